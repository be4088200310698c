/*
 * Carries an instance's configuration as two untyped JSON maps, "main" and "additional".
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class InstanceConfigurations
    {
        /// <summary>
        /// When read by System.Text.Json, the values in both maps come back as JsonElement.
        /// </summary>
        [JsonPropertyName("main")]
        public Dictionary<string, object> Main { get; set; }
        [JsonPropertyName("additional")]
        public Dictionary<string, object> Additional { get; set; }
    }
}
