using Data.Abstractions;

namespace Data.DTOs
{
    public class UpdateResponseData : IConsoleAppMessageData
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
    }
}
