// Stand-in for the instance plug-in, a product of its own that the bootstrapper loads through MEF: it logs what it is
// asked, asks for its config on Init (else reads instance-config.json in the plug-in's folder) and, on Execute, raises the
// bootstrapper's events when its config's "main" says so ("changeConfig", "requestReboot").
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.EventArguments;
using Resto.Front.Api;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text.Json;

namespace Instance
{
    [Export(typeof(IPluginInstance))]
    public class Instance : IPluginInstance
    {
        private InstanceConfigurations _config;

        public event EventHandler<bool> OnRequestRebootFromInstance;
        public event EventHandler<InstanceConfigurations> OnConfigChangedFromInstance;
        public event EventHandler<ConfigInstanceEventArgs> OnNeedConfigInstance;

        public bool IsStopped { get; private set; }

        public void Init()
        {
            var args = new ConfigInstanceEventArgs();
            OnNeedConfigInstance?.Invoke(this, args);

            var localConfig = Path.Combine(Path.GetDirectoryName(typeof(IPluginInstance).Assembly.Location), "instance-config.json");
            _config = args.Config ?? (File.Exists(localConfig) ? JsonSerializer.Deserialize<InstanceConfigurations>(File.ReadAllText(localConfig)) : null);
            Log($"Init with config {JsonSerializer.Serialize(_config)}");
        }

        public void Execute()
        {
            Log("Execute");
            if (IsSet("changeConfig"))
            {
                _config.Main["changedAt"] = DateTime.Now.ToString("s");
                OnConfigChangedFromInstance?.Invoke(this, _config);
            }
            if (IsSet("requestReboot"))
            {
                OnRequestRebootFromInstance?.Invoke(this, true);
            }
        }

        public void UpdateConfig(InstanceConfigurations newConfig)
        {
            _config = newConfig;
            Log($"UpdateConfig {JsonSerializer.Serialize(newConfig)}");
        }

        public void BeforeReboot(string sender)
        {
            IsStopped = true;
            Log($"BeforeReboot from {sender}");
        }

        private bool IsSet(string key)
        {
            return _config?.Main != null && _config.Main.TryGetValue(key, out var value) && $"{value}".Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private static void Log(string message)
        {
            PluginContext.Log.Info($"Instance: {message}");
        }
    }
}
