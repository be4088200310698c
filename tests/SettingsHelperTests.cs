using Get.Front.RemarkedPlugin.Helpers;
using System;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class SettingsHelperTests
    {
        [Fact]
        public void CheckAndOverrideSettings_TakesValidValues_KeepsDefaultForMalformedOne()
        {
            TestHost.WriteSettings(new { allowPreview = true, updaterType = "Server", updatePeriodTime = "every hour" });

            SettingsHelper.CheckAndOverrideSettings();

            Assert.True(SettingsHelper.AllowPreview);
            Assert.Equal(Data.Enums.UpdaterType.Server, SettingsHelper.UpdaterType);
            Assert.Equal(TimeSpan.FromHours(1), SettingsHelper.UpdatePeriodTime);
        }
    }
}
