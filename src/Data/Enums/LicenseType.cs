namespace Data.Enums
{
    public enum LicenseType
    {
        Full,
        InfoService
    }
}
