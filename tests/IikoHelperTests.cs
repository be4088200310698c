using Get.Front.RemarkedPlugin.Helpers;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class IikoHelperTests
    {
        [Fact]
        public void SetProps_ReadsLogFilesDealerPageAndConfig()
        {
            TestHost.Init();
            using (var partners = new TestServer(200, "<html><body><p>Partner</p><h1>Dealer From Page</h1><h1>Other</h1></body></html>"))
            {
                TestHost.WriteSettings(new { partnersUrl = partners.Url });

                IikoHelper.SetProps().Wait();

                Assert.Equal("v9", IikoHelper.CurrentSdkVersion);
                Assert.Equal(TestHost.Hwid, IikoHelper.Hwid);
                Assert.Equal(4321, IikoHelper.FrontProcessId);
                Assert.Equal("Dealer From Page", IikoHelper.DealerName);
                Assert.Equal("http://127.0.0.1:9042/", IikoHelper.IikoServerUrl);
            }
        }
    }
}
