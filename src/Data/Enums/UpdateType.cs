namespace Data.Enums
{
    public enum UpdateType
    {
        AutomaticAsync,
        AutomaticSyncInTime,
        AutomaticWhenCafeSessionIsClosed
    }
}
