using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using Resto.Front.Api;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class InstanceTests
    {
        public InstanceTests()
        {
            TestHost.Init();
            TestHost.RemoveInstances();
        }

        [Fact]
        public void Start_LoadsNewestInstance_ExecuteRuns_RebootRequestReloadsIt()
        {
            TestHost.AddInstance("instance_old", "1.0.099");
            TestHost.AddInstance("instance_new", "1.0.200");
            File.WriteAllText(Path.Combine(TestHost.PluginFolder, "instance-config.json"), "{\"main\": {\"requestReboot\": true}}");
            using (var licenseServer = new TestServer(202, "{\"pluginId\": 7, \"type\": \"InfoService\"}"))
            {
                TestHost.WriteSettings(licenseServer.Url, licenseServer.Url);
                var logStart = TestHost.Log.Length;
                string NewLog() => TestHost.Log.Substring(logStart);

                using (new Services.RemarkedPlugin())
                {
                    Assert.Contains("Using instance[1.0.200.0] from 'instance_new'", NewLog());
                    var button = PluginContext.Operations.PluginsMenu.Single(b => b.Caption == "RemarkedPlugin: Execute");

                    button.Callback((null, null));
                    button.Callback((null, null));

                    Assert.Contains("Instance: Execute", NewLog());
                    TestHost.WaitFor(() => NewLog().Split(new[] { "Using instance[" }, StringSplitOptions.None).Length == 3 && PluginContext.Operations.PluginsMenu.Count == 1, "Reload");
                    Assert.Contains("Instance: BeforeReboot from Dispose", NewLog());
                    Assert.False(SettingsHelper.IsNeedReboot);
                }
            }
        }

        [Fact]
        public void GetMaxVersionInstanceInfo_SkipsOtherAssembliesAndUnsupportedVersions_ComparesFullVersions()
        {
            using (var server = new TestServer(200, "[{\"version\": \"1.0.300.0\", \"sdkVersions\": [\"v8\"]}]"))
            {
                TestHost.WriteSettings(new { monitoringServiceUrl = server.Url });
                TestHost.UseProgramServices();
                IikoHelper.SetProps().Wait();
                Services.RemarkedPlugin.InstancePluginVersion = new Version(9, 9);
                var updateService = new Services.Updaters.RepositoryAutoUpdateService(new IikoSdkPluginLoggingService(), new ConsoleAppHandler(new IikoSdkPluginLoggingService()));
                updateService.CheckUpdates(UpdateSource.Forced).Wait();
                IPluginInstanceHandler handler = new MefPluginInstanceHandler(new IikoSdkPluginLoggingService(), updateService);

                Assert.Null(handler.GetMaxVersionInstanceInfo());

                var expectedFolder = TestHost.AddInstance("instance_b", "1.0.200");
                TestHost.AddInstance("instance_a", "1.0.099");
                File.Copy(Path.Combine(TestHost.PluginFolder, "Data.dll"), Path.Combine(TestHost.AddInstance("instance_c", "1.0.300"), "Data.dll"));

                var instance = handler.GetMaxVersionInstanceInfo();

                Assert.Equal(expectedFolder, instance.Value.Key);
                Assert.Equal(new Version(1, 0, 200, 0), instance.Value.Value);
                Assert.Equal(new Version(1, 0, 200, 0), handler.InstanceVersion);
            }
        }

        [Fact]
        public void StubUpdateService_LicenceTypeChanged_Reboots()
        {
            TestHost.AddInstance("instance_1", "1.0.099");
            using (var licenseServer = new TestServer(202, "{\"pluginId\": 7, \"type\": \"InfoService\"}"))
            {
                TestHost.WriteSettings(licenseServer.Url, licenseServer.Url);
                using (new Services.RemarkedPlugin())
                {
                    var updateService = DependencyInjectionHelper.GetService<IUpdateService>();
                    Assert.IsType<Services.Updaters.StubUpdateService>(updateService);
                    licenseServer.Body = "{\"pluginId\": 7, \"type\": \"Full\"}";
                    var logStart = TestHost.Log.Length;

                    updateService.CheckUpdates(UpdateSource.InTime).Wait();

                    TestHost.WaitFor(() => TestHost.Log.Substring(logStart).Contains("Using instance[") && PluginContext.Operations.PluginsMenu.Count == 1, "Reboot");
                    Assert.Equal(LicenseType.Full, Services.RemarkedPlugin.LicenseType);
                    Assert.IsType<Services.Updaters.RepositoryAutoUpdateService>(DependencyInjectionHelper.GetService<IUpdateService>());
                }
            }
        }

        [Fact]
        public void StubUpdateService_LicenceRefusedOnRecheck_RebootShutsDown()
        {
            TestHost.AddInstance("instance_1", "1.0.099");
            using (var licenseServer = new TestServer(202, "{\"pluginId\": 7, \"type\": \"InfoService\"}"))
            {
                TestHost.WriteSettings(licenseServer.Url, licenseServer.Url);
                using (new Services.RemarkedPlugin())
                {
                    PluginContext.ShutdownReason = null;
                    var messageCount = PluginContext.Operations.Messages.Count;
                    licenseServer.Status = 403;
                    licenseServer.Body = "";

                    DependencyInjectionHelper.GetService<IUpdateService>().CheckUpdates(UpdateSource.InTime).Wait();

                    TestHost.WaitFor(() => PluginContext.ShutdownReason == "Unlicensed", "Shutdown");
                    Assert.Contains(PluginContext.Operations.Messages.Skip(messageCount), m => m.Contains(Properties.Resource.UnlicensedError));
                }
            }
        }
    }
}
