using System.Collections.Generic;

namespace Data.DTOs
{
    public class UpdateRulesInfo
    {
        public UpdateRulesInfo(List<PluginUpdateRuleInfo> rules)
        {
            Rules = rules;
        }

        public List<PluginUpdateRuleInfo> Rules { get; set; }
    }
}
