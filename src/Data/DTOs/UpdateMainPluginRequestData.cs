namespace Data.DTOs
{
    public class UpdateMainPluginRequestData : UpdateInstanceRequestData
    {
        public int FrontProcessId { get; set; }
        public bool RestartAfterUpdate { get; set; }
    }
}
