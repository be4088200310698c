using System;
using System.Collections.Generic;

namespace Data.DTOs
{
    public class PluginUpdateRuleInfo
    {
        public Version Version { get; set; }
        public bool IsPreview { get; set; }
        public List<string> SdkVersions { get; set; }
        public Version MainPluginVersion { get; set; }
    }
}
