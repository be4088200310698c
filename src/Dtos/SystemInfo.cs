/*
 * Packages a computer's name with string-keyed system details and, optionally, a snapshot of its
 * current load, for JSON output.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Get.Front.RemarkedPlugin.Dtos
{
    public class SystemInfo
    {
        /// <summary>
        /// Load info defaults to null. System.Text.Json can also use this single public constructor
        /// when reading, matching parameters to properties by name.
        /// </summary>
        public SystemInfo(string computerName, Dictionary<string, string> computerSystemInfo, Dictionary<string, string> computerCurrentSystemLoadInfo = null)
        {
            ComputerName = computerName;
            ComputerSystemInfo = computerSystemInfo;
            ComputerCurrentSystemLoadInfo = computerCurrentSystemLoadInfo;
        }

        [JsonPropertyName("computerName")]
        public string ComputerName { get; set; }
        [JsonPropertyName("computerSystemInfo")]
        public Dictionary<string, string> ComputerSystemInfo { get; set; }
        /// <summary>
        /// Left out of the JSON when null, so a payload without load data has no such key.
        /// </summary>
        [JsonPropertyName("computerCurrentSystemLoadInfo")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Dictionary<string, string> ComputerCurrentSystemLoadInfo { get; set; }
    }
}
