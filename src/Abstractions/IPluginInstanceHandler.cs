using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.EventArguments;
using System;
using System.Collections.Generic;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IPluginInstanceHandler : IDisposable
    {
        string InstancePath { get; }
        Version InstanceVersion { get; }

        event EventHandler OnInstanceStarted;
        event EventHandler<InstanceConfigurations> OnConfigChangedFromInstance;
        event EventHandler<ConfigInstanceEventArgs> OnNeedConfigInstance;

        bool TryStartInstance();
        KeyValuePair<string, Version>? GetMaxVersionInstanceInfo();
        void UpdateConfig(InstanceConfigurations newConfig);
        void BeforeReboot(string sender);
    }
}
