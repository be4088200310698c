/*
 * Describes how updates should run: the target version, automatic and preview switches, the update
 * type and a schedule.
 */
using Data.Converters;
using Data.Enums;
using System;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class UpdateSettingsInfo
    {
        [JsonPropertyName("version")]
        public Version Version { get; set; }
        [JsonPropertyName("updateAutomatically")]
        public bool UpdateAutomatically { get; set; }
        [JsonPropertyName("usePreviewVersions")]
        public bool UsePreviewVersions { get; set; }
        /// <summary>
        /// Read through a custom converter for UpdateType instead of the default enum handling.
        /// </summary>
        [JsonPropertyName("updateType")]
        [JsonConverter(typeof(FlexibleEnumConverter<UpdateType>))]
        public UpdateType UpdateType { get; set; }
        /// <summary>
        /// The schedule stays an unparsed string here.
        /// </summary>
        [JsonPropertyName("schedule")]
        public string Schedule { get; set; }
    }
}
