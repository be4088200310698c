using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using Get.Front.RemarkedPlugin.Services.Updaters;
using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class UpdateTests : IClassFixture<MonitoringStandIn>
    {
        private readonly MonitoringStandIn _monitoring;

        public UpdateTests(MonitoringStandIn monitoring)
        {
            TestHost.Init();
            TestHost.RemoveInstances();
            _monitoring = monitoring;
        }

        [Fact]
        public void Start_NewerRule_UpdaterUnpacksInstance_RebootLoadsAndReportsIt()
        {
            TestHost.AddInstance("instance_1", "1.0.099");
            var archiveSource = TestHost.AddInstance("instance_archive", "1.0.200");
            ZipFile.CreateFromDirectory(archiveSource, Path.Combine(_monitoring.DataFolder, "files", "instance_1.0.200.0.zip"));
            Directory.Delete(archiveSource, true);
            File.WriteAllText(Path.Combine(_monitoring.DataFolder, "rules.json"), "[{\"version\": \"1.0.200.0\", \"sdkVersions\": [\"V9\"], \"mainPluginVersion\": \"1.0.0.0\"}]");
            using (var licenseServer = new TestServer(202, "{\"pluginId\": 7, \"type\": \"Full\"}"))
            {
                TestHost.WriteSettings(_monitoring.Url, licenseServer.Url);
                var logStart = TestHost.Log.Length;

                using (new Services.RemarkedPlugin())
                {
                    // The repository URLs are not served yet: the first start fails, the timer tries again.
                    File.WriteAllText(Path.Combine(_monitoring.DataFolder, "repo.json"), $"{{\"downloadPluginUrl\": \"{_monitoring.Url}files\"}}");
                    TestHost.WaitFor(() => TestHost.Log.Substring(logStart).Contains("Rebooting the plugin"), "Reboot");
                    Assert.True(File.Exists(Path.Combine(SettingsHelper.LocalPath, "instance_1.0.200.0", "Instance.dll")));
                    Assert.Contains("[INFO message from RemarkedPlugin] Instance updated to version 1.0.200.0", PluginContext.Operations.Messages);
                    TestHost.WaitFor(() => TestHost.Log.Substring(logStart).LastIndexOf("Using instance[1.0.200.0]") > TestHost.Log.Substring(logStart).IndexOf("Rebooting") && PluginContext.Operations.PluginsMenu.Count == 1, "Reload");
                    _monitoring.WaitFor("Plug-in 7 started instance version 1.0.200.0");
                }
            }
        }

        [Fact]
        public void CheckUpdates_TakesNewestRuleForThisSdk_PreviewOnlyWhenAllowed_OnlyNewerThanRunning()
        {
            const string rules = "[{\"version\": \"1.0.300.0\", \"isPreview\": true, \"sdkVersions\": [\"V9\"]}, "
                + "{\"version\": \"1.0.250.0\", \"sdkVersions\": [\"V8\"]}, {\"version\": \"1.0.200.0\", \"sdkVersions\": [\"V8\", \"V9\"]}]";
            using (var server = new TestServer(200, rules))
            {
                string UpdatedTo(bool allowPreview, Version running)
                {
                    TestHost.WriteSettings(new { monitoringServiceUrl = server.Url, allowPreview, updaterFullName = Path.Combine(TestHost.PluginFolder, "Updater.exe") });
                    TestHost.UseProgramServices();
                    IikoHelper.SetProps().Wait();
                    Services.RemarkedPlugin.InstancePluginVersion = running;
                    var logStart = TestHost.Log.Length;
                    var logger = new IikoSdkPluginLoggingService();

                    new RepositoryAutoUpdateService(logger, new ConsoleAppHandler(logger)).CheckUpdates(UpdateSource.Forced).Wait();

                    var log = TestHost.Log.Substring(logStart);
                    var start = log.IndexOf("Updating instance to version ");
                    return start < 0 ? null : log.Substring(start + 29, 9);
                }

                Assert.Equal("1.0.200.0", UpdatedTo(false, new Version(1, 0, 99, 0)));
                Assert.Equal("1.0.300.0", UpdatedTo(true, new Version(1, 0, 99, 0)));
                Assert.Null(UpdatedTo(true, new Version(1, 0, 300, 0)));
            }
        }

        [Theory]
        [InlineData(UpdateType.AutomaticAsync, null, false, true, null)]
        [InlineData(UpdateType.AutomaticSyncInTime, "2026-12-10 03:30", false, false, "2026-12-10 03:30")]
        [InlineData(UpdateType.AutomaticWhenCafeSessionIsClosed, null, true, false, null)]
        public void ChangeUpdateSettings_SetsTriggersOfTheUpdateType(UpdateType updateType, string schedule, bool whenCafeSessionClosed, bool forceUpdate, string inTime)
        {
            TestHost.Init();

            SettingsHelper.ChangeUpdateSettings(new UpdateSettingsInfo { UpdateType = updateType, Schedule = schedule, UsePreviewVersions = true });

            Assert.Equal(updateType, SettingsHelper.UpdateType);
            Assert.True(SettingsHelper.AllowPreview);
            Assert.Equal(whenCafeSessionClosed, SettingsHelper.UpdateWhenCafeSassionClosed);
            Assert.Equal(forceUpdate, SettingsHelper.IsNeedForceUpdate);
            Assert.Equal(inTime is null ? (DateTime?)null : DateTime.Parse(inTime), SettingsHelper.UpdateInTime);
        }

        [Fact]
        public void LaunchConsoleAppUpdater_LogsAndShowsMessageKinds_ReturnsResponseData()
        {
            var cyrillic = Encoding.GetEncoding(1251).GetString(Encoding.GetEncoding(866).GetBytes("Готово"));
            var script = Path.Combine(TestHost.DataFolder, "updater.sh");
            File.WriteAllText(script, "#!/bin/sh\necho '[INFO] info line'\necho '[WARN] warn line'\necho '[ERROR] error line'\n"
                + $"echo '[INFO_MESSAGE] {cyrillic}'\necho '[WARN_MESSAGE] warn message'\necho '[ERROR_MESSAGE] error message'\n"
                + "echo '{\"type\":\"Response\",\"method\":\"UpdateInstance\",\"data\":{\"isSuccess\":true,\"message\":\"done\"}}'\necho '[INFO] after'\n");
            Process.Start("chmod", $"+x {script}").WaitForExit();
            TestHost.WriteSettings(new { updaterFullName = script });
            var logStart = TestHost.Log.Length;

            var response = new ConsoleAppHandler(new IikoSdkPluginLoggingService())
                .LaunchConsoleAppUpdater<UpdateResponseData>(ConsoleAppMethod.UpdateInstance, new UpdateInstanceRequestData());

            Assert.True(response.IsSuccess);
            Assert.Equal("done", response.Message);
            var log = TestHost.Log.Substring(logStart);
            Assert.Contains("[INFO] info line", log);
            Assert.Contains("[WARN] warn line", log);
            Assert.Contains("[ERROR] error line", log);
            Assert.DoesNotContain("after", log);
            Assert.Contains("[INFO message from RemarkedPlugin] Готово", PluginContext.Operations.Messages);
            Assert.Contains("[WARNING message from RemarkedPlugin] warn message", PluginContext.Operations.Messages);
            Assert.Contains("[ERROR message from RemarkedPlugin] error message", PluginContext.Operations.Messages);
        }
    }
}
