using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Get.Front.RemarkedPlugin.Tests
{
    public class FileRepositoryServiceTests
    {
        private readonly FileRepositoryService _service;

        public FileRepositoryServiceTests()
        {
            TestHost.Init();
            _service = new FileRepositoryService(new IikoSdkPluginLoggingService());
        }

        [Fact]
        public void GetDirectoryInfo_MapsRootsFlagsReadOnlyFormatsSizes_RefusesOtherPaths()
        {
            var folder = Path.Combine(SettingsHelper.LocalPath, "listing");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "a.bin"), new byte[1536]);
            var pluginConfigs = Path.Combine(SettingsHelper.CashServerPath, "PluginConfigs", SettingsHelper.FullPluginName);
            Directory.CreateDirectory(pluginConfigs);
            try
            {
                var listing = _service.GetDirectoryInfo("pluginPath/listing");

                Assert.Equal(new[] { "sub", "a.bin" }, listing.Items.Select(i => i.Name));
                Assert.Equal(PathItemType.FOLDER, listing.Items[0].Type);
                Assert.Equal("1,5 KB", listing.Items[1].Size);
                Assert.All(listing.Items, i => Assert.False(i.IsReadonly));
                Assert.All(_service.GetDirectoryInfo("cashServer").Items, i => Assert.True(i.IsReadonly));
                Assert.All(_service.GetDirectoryInfo("cashServer/PluginConfigs").Items, i => Assert.True(i.IsReadonly));
                File.WriteAllText(Path.Combine(pluginConfigs, "config.json"), "{}");
                Assert.DoesNotContain(_service.GetDirectoryInfo($"cashServer/PluginConfigs/{SettingsHelper.FullPluginName}").Items, i => i.IsReadonly);

                Assert.Equal("Path name not available", Assert.Throws<ArgumentException>(() => _service.GetDirectoryInfo("pluginPath/listing/../..")).Message);
                Assert.Equal("Path name not available", Assert.Throws<ArgumentException>(() => _service.GetDirectoryInfo("/etc")).Message);
                Assert.Equal("Directory not available", Assert.Throws<ArgumentException>(() => _service.GetDirectoryInfo("pluginPath/missing")).Message);
            }
            finally
            {
                Directory.Delete(folder, true);
                Directory.Delete(pluginConfigs, true);
            }
        }

        [Fact]
        public void SendFilesAsync_SkipsMissingFilesAndFilesOverTheLimit_SplitsTheRestIntoArchivesUnderIt()
        {
            var folder = Path.Combine(SettingsHelper.LocalPath, "big");
            Directory.CreateDirectory(folder);
            foreach (var (name, megabytes) in new[] { ("a.log", 120), ("b.log", 100), ("c.log", 201) })
            {
                using (var file = File.Create(Path.Combine(folder, name)))
                {
                    file.SetLength(megabytes * 1024L * 1024);
                }
            }
            try
            {
                using (var server = new TestServer(200, ""))
                {
                    Assert.True(_service.SendFilesAsync(server.Url, new[] { "a.log", "b.log", "c.log", "missing.log" }.Select(f => $"pluginPath/big/{f}").ToList()).Result);
                    Assert.Equal(2, server.RequestCount);
                    Assert.Contains("filename=\"Files_[1]_", server.LastRequest);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
