namespace Data.Enums
{
    public enum ConsoleAppMessageType
    {
        Request,
        Response
    }
}
