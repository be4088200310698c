using Data.DTOs;
using Get.Front.RemarkedPlugin.Dtos;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IServerConnector : IDisposable
    {
        event EventHandler UpdateRulesChanged;
        event EventHandler Initialized;

        Task GetPluginsRepoUrls();
        Task<UpdateRulesInfo> GetUpdateRules();
        Task GetUpdateSettings();
        Task<InstanceConfigurations> GetConfig();
        Task SendUpdatedConfig(InstanceConfigurations newConfig);
        Task<SetStartedInstanceResponse> SendStartedInstanceVersion(Version instanceVersion);
    }
}
