using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.EventArguments;
using System;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IPluginInstance
    {
        event EventHandler<bool> OnRequestRebootFromInstance;
        event EventHandler<InstanceConfigurations> OnConfigChangedFromInstance;
        event EventHandler<ConfigInstanceEventArgs> OnNeedConfigInstance;

        bool IsStopped { get; }

        void Init();
        void Execute();
        void UpdateConfig(InstanceConfigurations newConfig);
        void BeforeReboot(string sender);
    }
}
