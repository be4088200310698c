using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Properties;
using Resto.Front.Api;
using System;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services
{
    public class LicenseService : ILicenseService
    {
        private ILoggerService _logger;
        private IExternalServiceClient _externalServiceClient;
        private ISystemHandler _systemInfoHandler;

        public LicenseService(ILoggerService logger, IExternalServiceClient externalServiceClient, ISystemHandler systemHandler)
        {
            _logger = logger;
            _externalServiceClient = externalServiceClient;
            _systemInfoHandler = systemHandler;
        }

        public async Task<LicenseType> TryCheckLicense(Version updaterVersion)
        {
            var body = new LicenseRequest()
            .AddRmsInfo(
                crmId: IikoHelper.CrmId,
                iikoUid: IikoHelper.IikoUid,
                iikoVersion: IikoHelper.IikoVersion.ToString(),
                companyName: IikoHelper.CompanyName,
                dealerName: IikoHelper.DealerName,
                hwid: IikoHelper.Hwid)
            .AddRestourantInfo(
                restaurantId: IikoHelper.RestaurantId,
                restaurantName: IikoHelper.RestaurantName,
                departmentCode: IikoHelper.DepartmentCode,
                legalName: IikoHelper.LegalName,
                currency: IikoHelper.Currency,
                iikoUrl: IikoHelper.IikoServerUrl)
            .AddGroupInfo(
                groupId: IikoHelper.GroupId,
                groupName: IikoHelper.GroupName,
                storeworkMode: IikoHelper.GroupServiceMode)
            .AddTerminalInfo(
                terminalId: IikoHelper.TerminalId,
                terminalName: IikoHelper.TerminalName,
                isMaster: IikoHelper.IsMainTerminal,
                cultureName: IikoHelper.CultureName)
            .AddPluginInfo(
                pluginName: SettingsHelper.PluginName,
                sdkId: 21016318,
                sdkVersion: IikoHelper.CurrentSdkVersion,
                pluginVersion: SettingsHelper.MainPluginVersion.ToString(),
                updaterPluginVersion: updaterVersion?.ToString(),
                instancePluginVersion: RemarkedPlugin.InstancePluginVersion?.ToString())
            .AddAdditionalInfo(SettingsHelper.AdditionalInfo)
            .AddSystemInfo(_systemInfoHandler.GetSystemInfo())
            .AddUsersAssotiations(SettingsHelper.UsersAssotiations);

            var (response, licResponse) = await _externalServiceClient.Post<LicenseRequest, LicenseResponse>(SettingsHelper.CheckLicenseUrl, body);

            if (response == System.Net.HttpStatusCode.Forbidden)
            {
                RemarkedPlugin.LicenseType = (LicenseType)(-1);

                PluginContext.Operations.AddErrorMessage(Resource.UnlicensedError, SettingsHelper.PluginName);
                PluginContext.Shutdown("Unlicensed");

                return (LicenseType)(-1);
            }

            if (response == System.Net.HttpStatusCode.Accepted)
            {
                RemarkedPlugin.PluginId = licResponse.PluginId;
                RemarkedPlugin.LicenseType = licResponse.Type;

                return licResponse.Type;
            }

            _logger.Warn($"Update service not started LicenseType is '{response}'");
            RemarkedPlugin.LicenseType = LicenseType.InfoService;

            return LicenseType.InfoService;
        }
    }
}
