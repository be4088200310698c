using Data;
using Data.Enums;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class LicenseServiceTests
    {
        [Theory]
        [InlineData(202, "{\"pluginId\": 42, \"type\": \"Full\"}", LicenseType.Full, 42)]
        [InlineData(500, "", LicenseType.InfoService, -5)]
        public void TryCheckLicense_TakesTypeAndPluginIdFromAcceptedAnswer_ElseInfoService(int status, string body, LicenseType expected, int pluginId)
        {
            TestHost.Init();
            using (var licenseServer = new TestServer(status, body))
            {
                TestHost.WriteSettings(new { checkLicenseUrl = licenseServer.Url });
                IikoHelper.SetProps().Wait();
                Services.RemarkedPlugin.PluginId = -5;
                var service = new LicenseService(new IikoSdkPluginLoggingService(), new ExternalServiceClient(), new SystemHandler());

                var licenseType = service.TryCheckLicense(null).Result;

                Assert.Equal(expected, licenseType);
                Assert.Equal(expected, Services.RemarkedPlugin.LicenseType);
                Assert.Equal(pluginId, Services.RemarkedPlugin.PluginId);
            }
        }
    }
}
