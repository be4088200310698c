namespace Data.Abstractions
{
    public interface IConsoleAppMessageData
    {
    }
}
