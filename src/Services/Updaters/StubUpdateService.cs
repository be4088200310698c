/*
 * Update service that performs no updates: its update methods only log warnings or do nothing, and
 * IsSupportCurrentSDK accepts every version. Its one live job is a license check. A timer built in
 * the field initializer fires one minute after construction and then every minute. Each tick
 * resolves IUpdateService from the container and calls CheckUpdates, which posts a license request
 * and sets the reboot flag when the returned license type differs from RemarkedPlugin.LicenseType.
 */
using Data;
using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services.Updaters
{
    internal class StubUpdateService :
        IUpdateService
    {
        /// <summary>
        /// The field is static, so every instance uses the logger from the most recently
        /// constructed one.
        /// </summary>
        protected static IPluginLogger _logger;
        public bool IsInitialized { get; set; } = true;
        private IPluginInstanceHandler _pluginInstanceHandler;

        /// <summary>
        /// Created together with the object, so ticks begin even if TryInit has not run yet.
        /// </summary>
        private System.Threading.Timer _checkUpdateTimer = new System.Threading.Timer(
            callback: CheckUpdates,
            state: "InTime",
            dueTime: TimeSpan.FromMinutes(1),
            period: TimeSpan.FromMinutes(1));
        public StubUpdateService(IPluginLogger logger)
        {
            _logger = logger;
        }

        public async Task<bool> TryInit()
        {
            await Task.Delay(10);

            // Until this runs, _pluginInstanceHandler is null and the license request sends no
            // instance version.
            _pluginInstanceHandler = DependencyInjectionHelper.GetService<IPluginInstanceHandler>();

            return true;
        }
        public async Task CheckUpdates(UpdateSource source)
        {
            using var scopedService = DependencyInjectionHelper.GetScopedService<IExternalServiceClient>();

            var previousLicenseType = RemarkedPlugin.LicenseType;
            var licenseType = await TryCheckLicense(scopedService);

            _logger.Warn($"Unsupported method 'CheckUpdates' in '{nameof(StubUpdateService)}'");

            // The new type is not stored here; only the reboot flag is set.
            if (licenseType != previousLicenseType)
            {
                _logger.Warn($"Restarting plugin, because license type is '{licenseType}'");
                SettingsHelper.ChangeIsNeedRebootProp();
            }
        }
        public void StartUpdateMainPlugin(bool restartAfterUpdate)
        {
            _logger.Warn($"Unsupported method 'StartUpdateMainPlugin' in '{nameof(StubUpdateService)}'");
        }
        /// <summary>
        /// Always returns true, so with this service MefPluginInstanceHandler skips no instance
        /// version.
        /// </summary>
        public bool IsSupportCurrentSDK(Version instancePluginVersion)
        {
            _logger.Warn($"Unsupported method 'IsSupportCurrentSDK' in '{nameof(StubUpdateService)}'");

            return true;
        }
        public async Task UpdateToVersion(Version version)
        {
        }

        private static async void CheckUpdates(Object state)
        {
            // Goes through the container, so the call lands on whichever IUpdateService is
            // registered, not necessarily this object.
            var updateService = DependencyInjectionHelper.GetService<IUpdateService>();

            await updateService.CheckUpdates(UpdateSource.Forced);
        }

        /// <summary>
        /// Builds the request from host and settings data and posts it to CheckLicenseUrl.
        /// </summary>
        private async Task<LicenseType> TryCheckLicense(IExternalServiceClient client)
        {
            var urlForLicenseCheck = SettingsHelper.CheckLicenseUrl;

            var request = new LicenseRequest()
                .AddRmsInfo(
                    IikoHelper.CrmId,
                    IikoHelper.IikoUid,
                    IikoHelper.IikoVersion.ToString(),
                    IikoHelper.CompanyName,
                    IikoHelper.DealerName,
                    IikoHelper.Hwid)
                .AddRestourantInfo(
                    IikoHelper.RestaurantId,
                    IikoHelper.RestaurantName,
                    IikoHelper.DepartmentCode,
                    IikoHelper.LegalName,
                    IikoHelper.Currency,
                    IikoHelper.IikoServerUrl)
                .AddGroupInfo(
                    IikoHelper.GroupId,
                    IikoHelper.GroupName,
                    IikoHelper.GroupServiceMode)
                .AddTerminalInfo(
                    IikoHelper.TerminalId,
                    IikoHelper.TerminalName,
                    IikoHelper.IsMainTerminal,
                    IikoHelper.CultureName)
                .AddPluginInfo(
                    SettingsHelper.PluginName,
                    21016318,
                    IikoHelper.CurrentSdkVersion,
                    SettingsHelper.MainPluginVersion.ToString(),
                    null,
                    _pluginInstanceHandler?.InstanceVersion?.ToString()
                )
                .AddAdditionalInfo(SettingsHelper.AdditionalInfo)
                .AddUsersAssotiations(SettingsHelper.UsersAssotiations);

            var (statusType, response) = await client.Post<LicenseRequest, LicenseResponse>(urlForLicenseCheck, request);
            // A 303 See Other status counts as a full license, and 403 Forbidden gives -1 cast to
            // LicenseType; any other status uses the Type from the response body.
            if (statusType == System.Net.HttpStatusCode.SeeOther)
            {
                return LicenseType.Full;
            }
            if (statusType == System.Net.HttpStatusCode.Forbidden)
            {
                return (LicenseType)(-1);
            }

            return response.Type;
        }

        public void Dispose()
        {
        }
    }
}
