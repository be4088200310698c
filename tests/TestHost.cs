using FrontHost;
using Get.Front.RemarkedPlugin.Helpers;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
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
            UseProgramServices();
        }

        // Read with the file open for writing too, so the host's log append never meets a sharing violation.
        public static string Log
        {
            get
            {
                using (var stream = new FileStream(Path.Combine(DataFolder, "Logs", $"plugin-{Path.GetFileName(PluginFolder.TrimEnd('/'))}.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // Puts a copy of the instance stand-in, with the given file version, into a folder beside the plug-in.
        public static string AddInstance(string folderName, string fileVersion)
        {
            var folder = Path.Combine(SettingsHelper.LocalPath, folderName);
            Directory.CreateDirectory(folder);
            var configuration = Path.GetFileName(Path.GetDirectoryName(PluginFolder.TrimEnd('/')));
            var dll = File.ReadAllBytes(Path.Combine(PluginFolder, "../../../../stubs/Instance/bin", configuration, "net48/Instance.dll"));
            var from = Encoding.Unicode.GetBytes("1.0.100");
            for (int i = 0; i <= dll.Length - from.Length; i++)
            {
                if (dll.Skip(i).Take(from.Length).SequenceEqual(from))
                {
                    Encoding.Unicode.GetBytes(fileVersion).CopyTo(dll, i);
                }
            }
            File.WriteAllBytes(Path.Combine(folder, "Instance.dll"), dll);
            return folder;
        }

        public static void RemoveInstances()
        {
            foreach (var folder in Directory.GetDirectories(SettingsHelper.LocalPath, "instance*"))
            {
                Directory.Delete(folder, true);
            }
            File.Delete(Path.Combine(PluginFolder, "instance-config.json"));
        }

        public static void WaitFor(Func<bool> condition, string what, Func<string> seen = null)
        {
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                {
                    throw new TimeoutException($"{what} not seen in:\n{(seen ?? (() => Log))()}");
                }
                Thread.Sleep(100);
            }
        }

        // The program's own services, for a test that works behind the start class.
        public static void UseProgramServices()
        {
            DependencyInjectionHelper.ServiceProvider = Services.RemarkedPlugin.CreateServiceProvider().CreateScope().ServiceProvider;
        }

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
                monitoringServiceUrl = monitoringUrl.TrimEnd('/'),
                checkLicenseUrl,
                partnersUrl = monitoringUrl + "partners",
                wsUrl = monitoringUrl.Replace("http", "ws") + "ws",
                updaterType,
                allowPreview,
                updaterFullName = Path.Combine(PluginFolder, "Updater.exe")
            });
        }
    }
}
