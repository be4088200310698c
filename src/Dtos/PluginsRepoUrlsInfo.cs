using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class PluginsRepoUrlsInfo
    {
        [JsonPropertyName("downloadPluginUrl")]
        public string DownloadPluginUrl { get; set; }
        [JsonPropertyName("downloadUpdaterUrl")]
        public string DownloadUpdaterUrl { get; set; }
    }
}
