/*
 * Describes one path and the entries listed under it, each a PathItem, as exchanged in JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class PathInfo
    {
        [JsonPropertyName("path")]
        public string Path { get; set; }
        [JsonPropertyName("items")]
        public List<PathItem> Items { get; set; }
    }
}
