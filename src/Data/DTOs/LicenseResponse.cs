using Data.Enums;

namespace Data.DTOs
{
    public class LicenseResponse
    {
        public int PluginId { get; set; }
        public LicenseType Type { get; set; }
    }
}
