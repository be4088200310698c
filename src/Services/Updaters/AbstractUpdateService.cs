using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Resto.Front.Api;
using System;
using System.Linq;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace Get.Front.RemarkedPlugin.Services.Updaters
{
    internal abstract class AbstractUpdateService : IDisposable
    {
        protected readonly IPluginLogger _logger;
        private readonly IConsoleAppHandler _consoleHandler;
        protected IPluginInstanceHandler _pluginInstanceHandler;
        protected Timer _checkUpdateTimer;
        private IDisposable _cafeSessionClosedSubscription;
        private UpdateRulesInfo _lastUpdateRules;
        private Version _mainPluginVersionToUpdate;

        protected AbstractUpdateService(IPluginLogger logger, IConsoleAppHandler consoleHandler)
        {
            _logger = logger;
            _consoleHandler = consoleHandler;
        }

        protected abstract Task GetPluginsRepoUrls();
        protected abstract Task<UpdateRulesInfo> GetUpdateRules();
        protected abstract Task<bool> ShouldTriggerUpdate(UpdateSource source);
        protected abstract Task<SetStartedInstanceResponse> SendStartedInstanceVersionAsync();
        protected abstract void TryInitExtended();

        public async Task<bool> TryInit()
        {
            _pluginInstanceHandler = DependencyInjectionHelper.GetService<IPluginInstanceHandler>();
            _pluginInstanceHandler.OnInstanceStarted += OnInstanceStarted;

            TryInitExtended();
            await GetPluginsRepoUrls();
            _pluginInstanceHandler.GetMaxVersionInstanceInfo();
            await CheckUpdates(UpdateSource.Forced);

            _cafeSessionClosedSubscription = PluginContext.Notifications.CafeSessionClosed
                .Subscribe(_ => CheckUpdates(UpdateSource.WhenCafeSessionClosed));

            return true;
        }

        public async Task CheckUpdates(UpdateSource source)
        {
            try
            {
                if (!await ShouldTriggerUpdate(source))
                {
                    return;
                }

                _lastUpdateRules = await GetUpdateRules();

                var rule = _lastUpdateRules?.Rules
                    .Where(r => (!r.IsPreview || SettingsHelper.AllowPreview) && IsSdkSupported(r))
                    .OrderByDescending(r => r.Version)
                    .FirstOrDefault();
                if (rule is null)
                {
                    _logger.Info($"No update rule for SDK '{IikoHelper.CurrentSdkVersion}' ({source})");
                    return;
                }

                if (RemarkedPlugin.InstancePluginVersion is null || rule.Version > RemarkedPlugin.InstancePluginVersion)
                {
                    await UpdateToVersion(rule.Version);
                }

                if (rule.MainPluginVersion > SettingsHelper.MainPluginVersion)
                {
                    _mainPluginVersionToUpdate = rule.MainPluginVersion;
                    SettingsHelper.IsNeedUpdateMainPlugin = true;
                    StartUpdateMainPlugin(true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public async Task UpdateToVersion(Version version)
        {
            _logger.Info($"Updating instance to version {version}");

            var response = await Task.Run(() => _consoleHandler.LaunchConsoleAppUpdater<UpdateResponseData>(
                ConsoleAppMethod.UpdateInstance,
                new UpdateInstanceRequestData { RepoUrl = SettingsHelper.PluginRepoPathUrl, Version = version, LocalPath = SettingsHelper.LocalPath }));

            if (response?.IsSuccess != true)
            {
                _logger.Warn($"Instance is not updated to version {version}: {response?.Message}");
                return;
            }

            if (_pluginInstanceHandler?.InstanceVersion is not null && !SettingsHelper.IsNeedReboot)
            {
                SettingsHelper.ChangeIsNeedRebootProp();
            }
        }

        public void StartUpdateMainPlugin(bool restartAfterUpdate)
        {
            var response = _consoleHandler.LaunchConsoleAppUpdater<UpdateResponseData>(
                ConsoleAppMethod.UpdateMainPlugin,
                new UpdateMainPluginRequestData
                {
                    RepoUrl = SettingsHelper.PluginRepoPathUrl,
                    Version = _mainPluginVersionToUpdate,
                    LocalPath = SettingsHelper.LocalPath,
                    FrontProcessId = IikoHelper.FrontProcessId,
                    RestartAfterUpdate = restartAfterUpdate
                });

            _logger.Info($"Main plugin update to version {_mainPluginVersionToUpdate}: {response?.IsSuccess} {response?.Message}");
        }

        public bool IsSupportCurrentSDK(Version instancePluginVersion)
        {
            return _lastUpdateRules?.Rules.Any(r => r.Version == instancePluginVersion && !IsSdkSupported(r)) != true;
        }

        protected async void UpdateTimerEvent(object state)
        {
            await CheckUpdates(UpdateSource.InTime);
        }

        private static bool IsSdkSupported(PluginUpdateRuleInfo rule)
        {
            return rule.SdkVersions?.Contains(IikoHelper.CurrentSdkVersion, StringComparer.OrdinalIgnoreCase) == true;
        }

        private async void OnInstanceStarted(object sender, EventArgs e)
        {
            try
            {
                await SendStartedInstanceVersionAsync();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        public void Dispose()
        {
            _checkUpdateTimer?.Dispose();
            _cafeSessionClosedSubscription?.Dispose();
            if (_pluginInstanceHandler is not null)
            {
                _pluginInstanceHandler.OnInstanceStarted -= OnInstanceStarted;
            }
        }
    }
}
