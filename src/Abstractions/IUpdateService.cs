using Data.Enums;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IUpdateService : IDisposable
    {
        bool IsInitialized { get; }
        Task<bool> TryInit();
        Task CheckUpdates(UpdateSource source);
        void StartUpdateMainPlugin(bool restartAfterUpdate);
        bool IsSupportCurrentSDK(Version instancePluginVersion);
        Task UpdateToVersion(Version version);
    }
}
