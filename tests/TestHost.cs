using FrontHost;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Text.Json;

namespace Get.Front.RemarkedPlugin.Tests
{
    // Runs the plug-in's host stand-in once for the test process, over a data folder of its own.
    internal static class TestHost
    {
        public const string Hwid = "$8.9$0123456789abcdef0123456789abcdef01234567";
        public static readonly string PluginFolder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "remarked-tests-" + Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            Directory.CreateDirectory(Path.Combine(DataFolder, "Logs"));
            File.WriteAllText(Path.Combine(DataFolder, "Logs", "cash-server.log"),
                "10:00:00 INFO Starting\n10:00:00 INFO Loading\n10:00:00 INFO Connecting\n"
                + $"10:00:01 INFO Started ParentProcessId=4321\n10:00:01 INFO License key {Hwid} checked\n");
            File.WriteAllText(Path.Combine(DataFolder, "config.xml"), "<config><serverUrl>http://127.0.0.1:9042/RESTO</serverUrl></config>");
            Host.Setup(PluginFolder, DataFolder);
            DependencyInjectionHelper.ServiceProvider = new ServiceCollection()
                .AddSingleton<IPluginLogger, IikoSdkPluginLoggingService>()
                .BuildServiceProvider();
        }

        public static string Log => File.ReadAllText(Path.Combine(DataFolder, "Logs", $"plugin-{Path.GetFileName(PluginFolder.TrimEnd('/'))}.log"));

        public static void Init()
        {
        }

        public static void WriteSettings(object settings)
        {
            File.WriteAllText(Path.Combine(PluginFolder, "settings.json"), JsonSerializer.Serialize(settings));
            SettingsHelper.CheckAndOverrideSettings();
        }

        // Points every URL of the plug-in at the monitoring service stand-in, the licence check at its own URL.
        public static void WriteSettings(string monitoringUrl, string checkLicenseUrl, string updaterType = "Http", bool allowPreview = false)
        {
            WriteSettings(new
            {
                monitoringServiceUrl = monitoringUrl,
                checkLicenseUrl,
                partnersUrl = monitoringUrl + "partners",
                wsUrl = monitoringUrl.Replace("http", "ws") + "ws",
                updaterType,
                allowPreview
            });
        }
    }
}
