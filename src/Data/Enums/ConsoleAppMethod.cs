namespace Data.Enums
{
    public enum ConsoleAppMethod
    {
        UpdateInstance,
        UpdateMainPlugin
    }
}
