/*
 * Holds process-wide plugin settings as static properties with built-in defaults, which other code
 * reads and in part writes. CheckAndOverrideSettings overlays the defaults with values from
 * settings.json in the plugin folder, keeping the current value wherever the file gives nothing
 * usable. ChangeUpdateSettings applies an update policy passed as UpdateSettingsInfo and derives
 * the force, schedule and session-close flags from its UpdateType. ChangeIsNeedRebootProp only
 * sets the reboot flag.
 */
using Data.Enums;
using Get.Front.RemarkedPlugin.Dtos;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace Get.Front.RemarkedPlugin.Helpers
{
    public static class SettingsHelper
    {
        #region Читонутое
        private const string SettingsFileName = "settings.json";
        #endregion

        #region Основные
        public const int LicenseId = 0;
        public static string PluginName { get; private set; } = "RemarkedPlugin";
        /// <summary>
        /// Static initializers run in textual order, so this property, CheckLicenseUrl and
        /// UpdaterFileFullName are built from the defaults above them. Later overriding PluginName,
        /// MonitoringServiceUrl or LocalPath does not rebuild them.
        /// </summary>
        public static string FullPluginName { get; private set; } = $"Get.Front.{PluginName}";
        public static string LocalPath { get; private set; } = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static string CashServerPath { get; private set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "iiko/CashServer");
        public static Version MainPluginVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version;
        public static string MonitoringServiceUrl { get; set; } = "https://plugins-monitoring.example/";
        public static string CheckLicenseUrl { get; private set; } = $"{MonitoringServiceUrl}api/v1/plugins/license/check";
        public static string WsUrl { get; private set; } = "wss://plugins-monitoring.example/ws";
        public static string BrokerUrl { get; private set; } = "amqps://broker.plugins-monitoring.example";
        public static string PartnersUrl { get; private set; } = "https://partners.iiko.ru/service.html";
        public static string PluginRepoPathUrl { get; set; }
        public static string UpdaterRepoPathUrl { get; set; }
        public static string UpdaterFileFullName { get; private set; } = $"{LocalPath}/Updater.exe";
        /// <summary>
        /// Read from the host once, when the class is first used. It has no setter, and
        /// settings.json cannot change it.
        /// </summary>
        public static Guid TerminalId { get; } = PluginContext.Operations.GetHostTerminal().Id;
        public static bool UseTerminalId { get; private set; } = false;
        public static List<string> Tag { get; private set; } = new();
        public static bool AllowPreview { get; private set; }
        public static bool UpdateAutomatically { get; private set; }
        public static Version VersionToUpdate { get; private set; }
        public static TimeSpan UpdatePeriodTime { get; private set; } = TimeSpan.FromHours(1);
        public static bool IsNeedReboot { get; private set; }
        public static bool IsNeedUpdateMainPlugin { get; set; }
        public static bool IsNeedUpdateInstance { get; set; }
        public static bool IsNeedForceUpdate { get; private set; }
        public static bool UpdateWhenCafeSassionClosed { get; private set; }
        public static DateTime? UpdateInTime { get; private set; }
        /// <summary>
        /// CheckAndOverrideSettings sets this and AdditionalInfo to null when the file has no
        /// entries for them, even if they held values before.
        /// </summary>
        public static List<Guid> UsersAssotiations { get; set; }
        public static Dictionary<string, object> AdditionalInfo { get; private set; }
        public static UpdaterType UpdaterType { get; private set; } = UpdaterType.Http;
        public static UpdateType UpdateType { get; private set; } = UpdateType.AutomaticWhenCafeSessionIsClosed;
        #endregion

        /// <summary>
        /// A blank string, a missing nullable value, an empty list or a value that fails to parse
        /// keeps the current value, except for AdditionalInfo and UsersAssotiations, which reset to
        /// null. A missing file or a JSON null leaves everything unchanged. Malformed JSON is not
        /// caught here, so the exception reaches the caller.
        /// </summary>
        public static void CheckAndOverrideSettings()
        {
            if (!File.Exists($"{LocalPath}/{SettingsFileName}"))
            {
                return;
            }
            
            // The file is read from LocalPath before LocalPath itself may be replaced below. The
            // new value affects only later readers of LocalPath.
            var settingsFromFile = JsonSerializer.Deserialize<Settings>(File.ReadAllText($"{LocalPath}/{SettingsFileName}"), Data.Helpers.JsonHelper.JsonSerializerOptions);
            if (settingsFromFile == null)
            {
                return;
            }

            // Enum.TryParse also accepts numeric strings, so a number in the file is taken as an
            // UpdaterType value even when no named member matches it.
            UpdaterType = !string.IsNullOrWhiteSpace(settingsFromFile.UpdaterType) && Enum.TryParse(settingsFromFile.UpdaterType, out UpdaterType updaterType)
                ? updaterType
                : UpdaterType;

            PluginName = !string.IsNullOrWhiteSpace(settingsFromFile.MainPluginName) ? settingsFromFile.MainPluginName : PluginName;
            LocalPath = !string.IsNullOrWhiteSpace(settingsFromFile.LocalPath) ? settingsFromFile.LocalPath : LocalPath;
            UseTerminalId = settingsFromFile.UseTerminalId ?? UseTerminalId;
            Tag = settingsFromFile.Tag != null && settingsFromFile.Tag.Any() 
                ? settingsFromFile.Tag 
                : Tag;
            PluginRepoPathUrl = !string.IsNullOrWhiteSpace(settingsFromFile.PluginPathUrl) ? settingsFromFile.PluginPathUrl : PluginRepoPathUrl;
            UpdaterFileFullName = !string.IsNullOrWhiteSpace(settingsFromFile.UpdaterFullName) ? settingsFromFile.UpdaterFullName : UpdaterFileFullName;
            UpdaterRepoPathUrl = !string.IsNullOrWhiteSpace(settingsFromFile.UpdaterPathUrl) ? settingsFromFile.UpdaterPathUrl : UpdaterRepoPathUrl;
            // Uses TimeSpan.TryParse, so "02:00" means two hours and "1.00:00:00" means one day.
            // Any other value keeps the current period, one hour by default.
            UpdatePeriodTime = !string.IsNullOrWhiteSpace(settingsFromFile.UpdatePeriodTime) && TimeSpan.TryParse(settingsFromFile.UpdatePeriodTime, out var updatePeriodTime)
                ? updatePeriodTime
                : UpdatePeriodTime;
            AllowPreview = settingsFromFile.AllowPreview ?? AllowPreview;
            IsNeedForceUpdate = settingsFromFile.IsNeedForceUpdate ?? IsNeedForceUpdate;
            UpdateWhenCafeSassionClosed = settingsFromFile.UpdateWhenCafeSassionClosed ?? UpdateWhenCafeSassionClosed;
            // DateTime.TryParse uses the current culture's formats. An unparseable value keeps the
            // earlier UpdateInTime.
            UpdateInTime = !string.IsNullOrWhiteSpace(settingsFromFile.UpdateInTime) && DateTime.TryParse(settingsFromFile.UpdateInTime, out var updateInTime)
                ? updateInTime
                : UpdateInTime;

            MonitoringServiceUrl = !string.IsNullOrWhiteSpace(settingsFromFile.MonitoringServiceUrl)
                ? settingsFromFile.MonitoringServiceUrl
                : MonitoringServiceUrl;
            
            // Overridden independently of MonitoringServiceUrl. A new monitoring URL alone leaves
            // the license URL built from the default.
            CheckLicenseUrl = !string.IsNullOrWhiteSpace(settingsFromFile.CheckLicenseUrl) 
                ? settingsFromFile.CheckLicenseUrl
                : CheckLicenseUrl;

            WsUrl = !string.IsNullOrWhiteSpace(settingsFromFile.WsUrl)
                ? settingsFromFile.WsUrl
                : WsUrl;

            BrokerUrl = !string.IsNullOrWhiteSpace(settingsFromFile.BrokerUrl)
                ? settingsFromFile.BrokerUrl
                : BrokerUrl;

            AdditionalInfo = settingsFromFile.AdditionalInfo != null && settingsFromFile.AdditionalInfo.Any()
                ? settingsFromFile.AdditionalInfo
                : null;

            PartnersUrl = !string.IsNullOrWhiteSpace(settingsFromFile.PartnersUrl)
                ? settingsFromFile.PartnersUrl
                : PartnersUrl;

            UsersAssotiations = settingsFromFile.UsersAssotiations != null && settingsFromFile.UsersAssotiations.Any()
                ? settingsFromFile.UsersAssotiations
                : null;
        }

        /// <summary>
        /// Defaults to true, so a bare call marks a reboot as needed; passing false clears it.
        /// </summary>
        public static void ChangeIsNeedRebootProp(bool isNeedReboot = true)
        {
            IsNeedReboot = isNeedReboot;
        }

        /// <summary>
        /// The four direct assignments happen before the switch. If DateTime.Parse fails on
        /// Schedule, those four are already changed and the three derived flags keep their old
        /// values. UpdateType values not listed in the switch also keep the previous flags.
        /// </summary>
        public static void ChangeUpdateSettings(UpdateSettingsInfo updateSettingsInfo)
        {
            UpdateType = updateSettingsInfo.UpdateType;
            AllowPreview = updateSettingsInfo.UsePreviewVersions;
            UpdateAutomatically = updateSettingsInfo.UpdateAutomatically;
            VersionToUpdate = updateSettingsInfo.Version;

            switch (updateSettingsInfo.UpdateType)
            {
                // Updates at once: forced, with no schedule and no waiting for the session to
                // close.
                case UpdateType.AutomaticAsync:
                    UpdateWhenCafeSassionClosed = false;
                    IsNeedForceUpdate = true;
                    UpdateInTime = null;
                    break;
                // Schedule must parse as a date and time; otherwise DateTime.Parse throws.
                case UpdateType.AutomaticSyncInTime:
                    UpdateWhenCafeSassionClosed = false;
                    IsNeedForceUpdate = false;
                    UpdateInTime = DateTime.Parse(updateSettingsInfo.Schedule);
                    break;
                // Waits until the cafe session is closed, without forcing or scheduling.
                case UpdateType.AutomaticWhenCafeSessionIsClosed:
                    UpdateWhenCafeSassionClosed = true;
                    IsNeedForceUpdate = false;
                    UpdateInTime = null;
                    break;
            }
        }
    }
}
