namespace Data.Enums
{
    public enum UpdaterType
    {
        Http,
        Server
    }
}
