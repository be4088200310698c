/*
 * Wraps an InstanceConfigurations under a single "config" key for JSON exchange.
 */
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class UpdateConfig
    {
        [JsonPropertyName("config")]
        public InstanceConfigurations Config { get; set; }
    }
}
