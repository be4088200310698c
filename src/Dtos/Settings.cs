/*
 * Mirrors a JSON settings document for a plugin and its updater: where files live, where to fetch
 * them, when and how updates run, and which service endpoints to reach. Every property is a
 * reference or nullable type, so any key missing from the JSON stays null.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class Settings
    {
        [JsonPropertyName("mainPluginName")]
        public string MainPluginName { get; set; }
        [JsonPropertyName("localPath")]
        public string LocalPath { get; set; }
        [JsonPropertyName("pluginPathUrl")]
        public string PluginPathUrl { get; set; }
        [JsonPropertyName("updaterFullName")]
        public string UpdaterFullName { get; set; }
        [JsonPropertyName("updaterPathUrl")]
        public string UpdaterPathUrl { get; set; }
        /// <summary>
        /// The timing values here and in UpdateInTime are kept as strings; nothing in this class
        /// parses them.
        /// </summary>
        [JsonPropertyName("updatePeriodTime")]
        public string UpdatePeriodTime { get; set; }
        /// <summary>
        /// These flags are nullable, so a missing key (null) can be told apart from an explicit
        /// false.
        /// </summary>
        [JsonPropertyName("allowPreview")]
        public bool? AllowPreview { get; set; }
        [JsonPropertyName("isNeedForceUpdate")]
        public bool? IsNeedForceUpdate { get; set; }
        [JsonPropertyName("updateWhenCafeSassionClosed")]
        public bool? UpdateWhenCafeSassionClosed { get; set; }
        [JsonPropertyName("updateInTime")]
        public string UpdateInTime { get; set; }
        /// <summary>
        /// Free-form extras; System.Text.Json reads their values as JsonElement.
        /// </summary>
        [JsonPropertyName("additionalInfo")]
        public Dictionary<string, object> AdditionalInfo { get; set; }
        [JsonPropertyName("partnersUrl")]
        public string PartnersUrl { get; set; }
        [JsonPropertyName("checkLicenseUrl")]
        public string CheckLicenseUrl { get; set; }
        [JsonPropertyName("monitoringServiceUrl")]
        public string MonitoringServiceUrl { get; set; }
        [JsonPropertyName("wsUrl")]
        public string WsUrl { get; set; }
        [JsonPropertyName("brokerUrl")]
        public string BrokerUrl { get; set; }
        [JsonPropertyName("updaterType")]
        public string UpdaterType { get; set; }
        [JsonPropertyName("tag")]
        public List<string> Tag { get; set; }
        [JsonPropertyName("useTerminalId")]
        public bool? UseTerminalId { get; set; }
        /// <summary>
        /// Binds to the JSON key "usersAssociations"; each entry must be a GUID string, or
        /// deserialization throws.
        /// </summary>
        [JsonPropertyName("usersAssociations")]
        public List<Guid> UsersAssotiations { get; set; }
    }
}
