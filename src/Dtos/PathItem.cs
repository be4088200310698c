/*
 * Describes one entry under a path: its name, kind, read-only flag, size and last update time.
 */
using Data.Converters;
using Get.Front.RemarkedPlugin.Helpers;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class PathItem
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Read through a custom converter for PathItemType instead of the default enum handling.
        /// </summary>
        [JsonPropertyName("type")]
        [JsonConverter(typeof(FlexibleEnumConverter<PathItemType>))]
        public PathItemType Type { get; set; }
        [JsonPropertyName("readonly")]
        public bool IsReadonly { get; set; }
        /// <summary>
        /// Size and LastUpdate stay raw strings; nothing here parses them.
        /// </summary>
        [JsonPropertyName("size")]
        public string Size { get; set; }
        [JsonPropertyName("lastUpdate")]
        public string LastUpdate { get; set; }
    }
}
