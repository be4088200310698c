using Data.Enums;

namespace Data.DTOs
{
    public class ConsoleAppMessageInfo
    {
        public ConsoleAppMessageInfo(ConsoleAppMessageType type, ConsoleAppMethod method, object data)
        {
            Type = type;
            Method = method;
            Data = data;
        }

        public ConsoleAppMessageType Type { get; set; }
        public ConsoleAppMethod Method { get; set; }
        public object Data { get; set; }
    }
}
