namespace Data.Enums
{
    public enum UpdateSource
    {
        Forced,
        InTime,
        WhenCafeSessionClosed,
        FromCommand,
        FromServer
    }
}
