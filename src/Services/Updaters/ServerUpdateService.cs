/*
 * Update service variant driven by IServerConnector: rules, repo URLs, config and version
 * reporting all go through the connector. The constructor subscribes to the connector's events.
 * IsInitialized turns true only once the connector raises Initialized, and a rule change forces a
 * fresh update check. Config traffic between the loaded instance and the server is relayed through
 * the instance handler's events. ShouldTriggerUpdate uses the settings to decide whether an update
 * source may proceed or a pinned version is installed instead.
 */
using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.EventArguments;
using Get.Front.RemarkedPlugin.Helpers;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services.Updaters
{
    internal class ServerUpdateService :
        AbstractUpdateService,
        IUpdateService
    {
        private readonly IServerConnector _serverConnector;

        public bool IsInitialized { get; set; } = false;

        public ServerUpdateService(
            IPluginLogger logger,
            IConsoleAppHandler consoleHandler,
            IServerConnector serverConnector) : base(logger, consoleHandler)
        {
            _serverConnector = serverConnector;

            _serverConnector.UpdateRulesChanged += this.UpdateRulesChanged;
            _serverConnector.Initialized += this.OnInitialized;
        }






        #region ❂ Абстрактные методы базового класса

        protected override void TryInitExtended()
        {
            // Removing before adding keeps at most one subscription of this handler if this method
            // runs more than once.
            _pluginInstanceHandler.OnNeedConfigInstance -= this.OnNeedConfigInstance;
            _pluginInstanceHandler.OnNeedConfigInstance += this.OnNeedConfigInstance;
        }
        protected override Task<SetStartedInstanceResponse> SendStartedInstanceVersionAsync()
        {
            // From this call on, config changes raised by the instance are sent to the server.
            _pluginInstanceHandler.OnConfigChangedFromInstance += this.OnConfigChangedFromInstance;

            return _serverConnector.SendStartedInstanceVersion(_pluginInstanceHandler.InstanceVersion);
        }
        protected override Task GetPluginsRepoUrls()
        {
            return _serverConnector.GetPluginsRepoUrls();
        }
        protected override Task<UpdateRulesInfo?> GetUpdateRules()
        {
            return _serverConnector.GetUpdateRules();
        }

        #endregion ❂ Абстрактные методы базового класса

        #region ❂ Обработчики

        private void OnInitialized(object? sender, EventArgs e)
        {
            IsInitialized = true;
        }
        /// <summary>
        /// Settings are refreshed before the forced check so that check sees the new rules;
        /// catching here keeps exceptions from escaping an async void handler.
        /// </summary>
        private async void UpdateRulesChanged(object? sender, EventArgs e)
        {
            try
            {
                await _serverConnector.GetUpdateSettings();
                await this.CheckUpdates(UpdateSource.Forced);
            }
            catch (Exception ex)
            {
                _logger.Info($"{ex}");
            }
        }

        private void OnNeedConfigInstance(object? sender, ConfigInstanceEventArgs e)
        {
            // Waits synchronously because e.Config must be set before this handler returns.
            e.Config = _serverConnector.GetConfig().Result;
        }
        private async void OnConfigChangedFromInstance(object? sender, InstanceConfigurations newConfig)
        {
            await _serverConnector.SendUpdatedConfig(newConfig);
        }

        protected override async Task<bool> ShouldTriggerUpdate(UpdateSource source)
        {
            // Any one condition lets the update go ahead: a timed check with automatic updates on,
            // no instance version yet, the forced-update flag, a session-close check with that
            // option on, a command while UpdateInTime is set, or any request from the server.
            bool CheckAnyConditions()
            {
                return
                    (source == UpdateSource.InTime && SettingsHelper.UpdateAutomatically)
                    || RemarkedPlugin.InstancePluginVersion is null
                    || SettingsHelper.IsNeedForceUpdate
                    || (source == UpdateSource.WhenCafeSessionClosed && SettingsHelper.UpdateWhenCafeSassionClosed)
                    || (source == UpdateSource.FromCommand && SettingsHelper.UpdateInTime is not null)
                    || source == UpdateSource.FromServer;
            }

            if (CheckAnyConditions())
            {
                // A pinned VersionToUpdate is installed directly when no instance is running or
                // when it is newer, and false is returned after that install. For example, running
                // 1.2 with pin 1.3 installs 1.3 and returns false; with pin 1.1 the pin is ignored
                // and the method returns true.
                if (SettingsHelper.VersionToUpdate is not null)
                {
                    if (RemarkedPlugin.InstancePluginVersion is null)
                    {
                        await UpdateToVersion(SettingsHelper.VersionToUpdate);
                        return false;
                    }
                    else if (SettingsHelper.VersionToUpdate > RemarkedPlugin.InstancePluginVersion)
                    {
                        await UpdateToVersion(SettingsHelper.VersionToUpdate);
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        #endregion ❂ Обработчики
    }
}
