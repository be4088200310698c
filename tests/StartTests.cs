using Resto.Front.Api;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class StartTests : IClassFixture<MonitoringStandIn>
    {
        private readonly MonitoringStandIn _monitoring;

        public StartTests(MonitoringStandIn monitoring)
        {
            TestHost.Init();
            _monitoring = monitoring;
        }

        [Fact]
        public void Start_LicenceRefused_ShowsErrorAndShutsDown()
        {
            TestHost.WriteSettings(_monitoring.Url, _monitoring.Url + "api/v1/plugins/license/check");
            PluginContext.ShutdownReason = null;

            using (new Services.RemarkedPlugin())
            {
                Assert.Equal("Unlicensed", PluginContext.ShutdownReason);
                Assert.Contains(PluginContext.Operations.Messages, m => m.Contains(Properties.Resource.UnlicensedError));
                _monitoring.WaitFor("Licence check refused");
                Assert.Contains($"\"dealerName\":\"Demo Dealer LLC\",\"hwid\":\"{TestHost.Hwid}\"", _monitoring.Output);
                Assert.Contains("\"sdkVersion\":\"v9\"", _monitoring.Output);
            }
        }
    }
}
