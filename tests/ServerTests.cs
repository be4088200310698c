using Data.DTOs;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using Get.Front.RemarkedPlugin.Services.Updaters;
using Resto.Front.Api;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class ServerTests : IClassFixture<MonitoringStandIn>, IDisposable
    {
        private readonly MonitoringStandIn _monitoring;
        private readonly TestServer _licenseServer = new TestServer(202, "{\"pluginId\": 9, \"type\": \"Full\"}");

        public ServerTests(MonitoringStandIn monitoring)
        {
            TestHost.Init();
            TestHost.RemoveInstances();
            _monitoring = monitoring;
            File.WriteAllText(Path.Combine(_monitoring.DataFolder, "repo.json"), "{\"downloadPluginUrl\": \"http://127.0.0.1:9/files\"}");
            File.WriteAllText(Path.Combine(_monitoring.DataFolder, "rules.json"), "[{\"version\": \"1.0.100.0\", \"sdkVersions\": [\"V8\"]}]");
            File.WriteAllText(Path.Combine(_monitoring.DataFolder, "update-settings.json"), "{\"updateType\": \"AutomaticWhenCafeSessionIsClosed\"}");
            File.WriteAllText(Path.Combine(_monitoring.DataFolder, "config.json"), "{\"main\": {\"greeting\": \"from server\", \"changeConfig\": true}}");
            TestHost.WriteSettings(_monitoring.Url, _licenseServer.Url, "Server");
        }

        [Fact]
        public void ServerMode_RegistersConfiguresInstanceAndAnswersPushes()
        {
            TestHost.AddInstance("instance_1", "1.0.200");
            File.WriteAllText(Path.Combine(SettingsHelper.LocalPath, "a.txt"), "first file");
            File.WriteAllText(Path.Combine(SettingsHelper.LocalPath, "b.txt"), "second file");
            var logStart = TestHost.Log.Length;
            void WaitForLog(string text) => TestHost.WaitFor(() => TestHost.Log.Substring(logStart).Contains(text), text);

            using (new Services.RemarkedPlugin())
            {
                _monitoring.WaitFor("\"method\":\"Register\",\"data\":{\"pluginId\":9");
                WaitForLog("Instance: Init with config {\"main\":{\"greeting\":\"from server\",\"changeConfig\":true}");

                TestHost.WaitFor(() => PluginContext.Operations.PluginsMenu.Count == 1, "Execute button");
                PluginContext.Operations.PluginsMenu.Single().Callback((null, null));
                _monitoring.WaitFor("\"method\":\"SendUpdatedConfig\",\"data\":{\"main\":{\"greeting\":\"from server\",\"changeConfig\":true,\"changedAt\"");

                _monitoring.Type("config {\"main\": {\"greeting\": \"pushed\"}}");
                WaitForLog("Instance: UpdateConfig {\"main\":{\"greeting\":\"pushed\"}");

                _monitoring.Type("rules");
                _monitoring.WaitFor("\"method\":\"GetUpdateSettings\",\"data\":null");
                TestHost.WaitFor(() => SettingsHelper.UpdateWhenCafeSassionClosed, "Update settings");

                _monitoring.Type("dir pluginPath");
                _monitoring.WaitFor("{\"name\":\"a.txt\",\"type\":\"FILE\",\"readonly\":false,\"size\":\"10 B\"");

                _monitoring.Type("send pluginPath/a.txt pluginPath/b.txt");
                _monitoring.WaitFor("Uploaded Files_");
                _monitoring.Type("send pluginPath/b.txt");
                _monitoring.WaitFor(".txt (11 bytes)");

                _monitoring.Type("dir pluginPath/..");
                _monitoring.WaitFor("\"data\":null,\"error\":\"Path name not available\"");

                _monitoring.Type("sysinfo");
                _monitoring.WaitFor("\"computerCurrentSystemLoadInfo\":{\"CpuUsage\"");
                _monitoring.WaitFor($"GB / {new DriveInfo("/").TotalSize / (1024.0 * 1024 * 1024):N1}GB");
            }
        }

        [Fact]
        public void Requests_EachGetsItsOwnAnswer()
        {
            var logger = new IikoSdkPluginLoggingService();
            using (var connector = new ServerConnector(logger, new SystemHandler(), new FileRepositoryService(logger)))
            {
                var initialized = new TaskCompletionSource<bool>();
                connector.Initialized += (sender, e) => initialized.TrySetResult(true);
                Assert.True(initialized.Task.Wait(TimeSpan.FromSeconds(20)));

                var config = connector.GetConfig();
                var rules = connector.GetUpdateRules();
                var repoUrls = connector.GetPluginsRepoUrls();
                Task.WaitAll(config, rules, repoUrls);

                Assert.Equal("from server", config.Result.Main["greeting"].ToString());
                Assert.Equal(new Version(1, 0, 100, 0), rules.Result.Rules.Single().Version);
                Assert.Equal("http://127.0.0.1:9/files", SettingsHelper.PluginRepoPathUrl);
            }
        }

        [Fact]
        public void ShouldTriggerUpdate_FollowsSourceAndUpdateSettings()
        {
            var logger = new IikoSdkPluginLoggingService();
            TestHost.UseProgramServices();
            using (var connector = new ServerConnector(logger, new SystemHandler(), new FileRepositoryService(logger)))
            {
                var service = new TriggerProbe(logger, new ConsoleAppHandler(logger), connector);
                bool Triggers(UpdateSource source, UpdateType type, bool automatically = false, Version running = null, Version toUpdate = null)
                {
                    SettingsHelper.ChangeUpdateSettings(new UpdateSettingsInfo { UpdateType = type, UpdateAutomatically = automatically, Schedule = "03:00", Version = toUpdate });
                    Services.RemarkedPlugin.InstancePluginVersion = running ?? new Version(1, 0, 0, 0);
                    return service.Trigger(source).Result;
                }

                Assert.True(Triggers(UpdateSource.Forced, UpdateType.AutomaticAsync));
                Assert.False(Triggers(UpdateSource.Forced, UpdateType.AutomaticWhenCafeSessionIsClosed));
                Assert.True(Triggers(UpdateSource.WhenCafeSessionClosed, UpdateType.AutomaticWhenCafeSessionIsClosed));
                Assert.False(Triggers(UpdateSource.WhenCafeSessionClosed, UpdateType.AutomaticSyncInTime));
                Assert.True(Triggers(UpdateSource.FromCommand, UpdateType.AutomaticSyncInTime));
                Assert.False(Triggers(UpdateSource.FromCommand, UpdateType.AutomaticWhenCafeSessionIsClosed));
                Assert.True(Triggers(UpdateSource.InTime, UpdateType.AutomaticWhenCafeSessionIsClosed, automatically: true));
                Assert.False(Triggers(UpdateSource.InTime, UpdateType.AutomaticWhenCafeSessionIsClosed));
                Assert.True(Triggers(UpdateSource.FromServer, UpdateType.AutomaticWhenCafeSessionIsClosed));
                Assert.False(Triggers(UpdateSource.FromServer, UpdateType.AutomaticAsync, toUpdate: new Version(1, 0, 1, 0)));
                Assert.True(Triggers(UpdateSource.FromServer, UpdateType.AutomaticAsync, toUpdate: new Version(0, 9)));
            }
        }

        public void Dispose()
        {
            _licenseServer.Dispose();
        }

        private sealed class TriggerProbe : ServerUpdateService
        {
            public TriggerProbe(IPluginLogger logger, IConsoleAppHandler consoleHandler, IServerConnector serverConnector)
                : base(logger, consoleHandler, serverConnector)
            {
            }

            public Task<bool> Trigger(UpdateSource source) => ShouldTriggerUpdate(source);
        }
    }
}
