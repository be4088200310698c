/*
 * Update service variant that talks to the monitoring service over HTTP. Each hook opens a scoped
 * IExternalServiceClient, calls a plugin-specific GET endpoint built from MonitoringServiceUrl and
 * PluginId, and disposes the client when the method ends. It allows every update and schedules
 * periodic checks with a timer.
 */
using Data;
using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Data.Helpers;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Dtos;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Timer = System.Threading.Timer;

namespace Get.Front.RemarkedPlugin.Services.Updaters
{
    internal class RepositoryAutoUpdateService :
        AbstractUpdateService,
        IUpdateService
    {
        /// <summary>
        /// Starts as true; unlike ServerUpdateService, nothing here waits for a connection event.
        /// </summary>
        public bool IsInitialized { get; set; } = true;
        public RepositoryAutoUpdateService(
            IPluginLogger logger,
            IConsoleAppHandler consoleHandler) : base(logger, consoleHandler)
        {
        }
        protected override async Task GetPluginsRepoUrls()
        {
            using var scopedService = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

            // Both download URLs are stored in SettingsHelper rather than returned.
            var pluginsRepoUrls = await scopedService.Get<PluginsRepoUrlsInfo>(
                $"{SettingsHelper.MonitoringServiceUrl}/api/v1/plugins/{RemarkedPlugin.PluginId}/repo/get");

            SettingsHelper.PluginRepoPathUrl = pluginsRepoUrls.DownloadPluginUrl;
            SettingsHelper.UpdaterRepoPathUrl = pluginsRepoUrls.DownloadUpdaterUrl;
        }
        protected override async Task<UpdateRulesInfo?> GetUpdateRules()
        {
            using var scopedService = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

            var actualRules = await scopedService.Get<List<PluginUpdateRuleInfo>>(
                $"{SettingsHelper.MonitoringServiceUrl}/api/v1/plugins/{RemarkedPlugin.PluginId}/rules/get");

            // A null response becomes null rather than an empty rule set.
            return actualRules is null ? null : new UpdateRulesInfo(actualRules);
        }
        /// <summary>
        /// Every source triggers an update, and the method completes synchronously.
        /// </summary>
        protected override async Task<bool> ShouldTriggerUpdate(UpdateSource source)
        {
            return true;
        }
        protected override async Task<SetStartedInstanceResponse> SendStartedInstanceVersionAsync()
        {
            using var scopedService = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

            // The started instance version is sent as the last path segment; a null
            // InstanceVersion leaves that segment empty.
            return await scopedService.Get<SetStartedInstanceResponse>(
                $"{SettingsHelper.MonitoringServiceUrl}/api/v1/plugins/{RemarkedPlugin.PluginId}/version/set/{_pluginInstanceHandler.InstanceVersion}");
        }
        protected override void TryInitExtended()
        {
            // The timer first fires after one UpdatePeriodTime and then every UpdatePeriodTime,
            // passing the "CheckSettings" state to UpdateTimerEvent on each tick.
            _checkUpdateTimer = new Timer(
            callback: UpdateTimerEvent,
            state: "CheckSettings",
            dueTime: SettingsHelper.UpdatePeriodTime, 
            period: SettingsHelper.UpdatePeriodTime);
        }
    }
}
