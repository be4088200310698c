using System;
using System.Collections.Generic;

namespace Data.DTOs
{
    public class LicenseRequest
    {
        public Dictionary<string, object> RmsInfo { get; set; }
        public Dictionary<string, object> RestaurantInfo { get; set; }
        public Dictionary<string, object> GroupInfo { get; set; }
        public Dictionary<string, object> TerminalInfo { get; set; }
        public Dictionary<string, object> PluginInfo { get; set; }
        public Dictionary<string, object> AdditionalInfo { get; set; }
        public Dictionary<string, object> SystemInfo { get; set; }
        public List<Guid> UsersAssotiations { get; set; }

        public LicenseRequest AddRmsInfo(int? crmId, string iikoUid, string iikoVersion, string companyName, string dealerName, string hwid)
        {
            RmsInfo = new Dictionary<string, object>
            {
                ["crmId"] = crmId, ["iikoUid"] = iikoUid, ["iikoVersion"] = iikoVersion,
                ["companyName"] = companyName, ["dealerName"] = dealerName, ["hwid"] = hwid
            };
            return this;
        }

        public LicenseRequest AddRestourantInfo(Guid restaurantId, string restaurantName, string departmentCode, string legalName, string currency, string iikoUrl)
        {
            RestaurantInfo = new Dictionary<string, object>
            {
                ["restaurantId"] = restaurantId, ["restaurantName"] = restaurantName, ["departmentCode"] = departmentCode,
                ["legalName"] = legalName, ["currency"] = currency, ["iikoUrl"] = iikoUrl
            };
            return this;
        }

        public LicenseRequest AddGroupInfo(Guid groupId, string groupName, string storeworkMode)
        {
            GroupInfo = new Dictionary<string, object> { ["groupId"] = groupId, ["groupName"] = groupName, ["storeworkMode"] = storeworkMode };
            return this;
        }

        public LicenseRequest AddTerminalInfo(Guid terminalId, string terminalName, bool isMaster, string cultureName)
        {
            TerminalInfo = new Dictionary<string, object>
            {
                ["terminalId"] = terminalId, ["terminalName"] = terminalName, ["isMaster"] = isMaster, ["cultureName"] = cultureName
            };
            return this;
        }

        public LicenseRequest AddPluginInfo(string pluginName, int sdkId, string sdkVersion, string pluginVersion, string updaterPluginVersion, string instancePluginVersion)
        {
            PluginInfo = new Dictionary<string, object>
            {
                ["pluginName"] = pluginName, ["sdkId"] = sdkId, ["sdkVersion"] = sdkVersion, ["pluginVersion"] = pluginVersion,
                ["updaterPluginVersion"] = updaterPluginVersion, ["instancePluginVersion"] = instancePluginVersion
            };
            return this;
        }

        public LicenseRequest AddAdditionalInfo(Dictionary<string, object> additionalInfo)
        {
            AdditionalInfo = additionalInfo;
            return this;
        }

        public LicenseRequest AddSystemInfo((string pcName, Dictionary<string, string> staticInfo) systemInfo)
        {
            SystemInfo = new Dictionary<string, object> { ["pcName"] = systemInfo.pcName, ["staticInfo"] = systemInfo.staticInfo };
            return this;
        }

        public LicenseRequest AddUsersAssotiations(List<Guid> usersAssotiations)
        {
            UsersAssotiations = usersAssotiations;
            return this;
        }
    }
}
