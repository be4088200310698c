// Stand-in for the maker's Updater.exe: given `--data "<json>"`, it downloads the archive of the version asked for from
// the repository URL it is given ("instance_<version>.zip" or "main_<version>.zip") and unpacks it: an instance into
// instance_<version> beside the plug-in, the main plug-in into the plug-in folder (restarting iikoFront is only logged).
// It prints [INFO], [WARN], [ERROR] and [INFO_MESSAGE] lines and one Response line, as the plug-in reads them.
using Data.DTOs;
using Data.Enums;
using Data.Extentions;
using Data.Helpers;
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text.Json;

namespace Updater
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var request = JsonSerializer.Deserialize<ConsoleAppMessageInfo>(args[1], JsonHelper.JsonSerializerOptions);
            var data = request.Data.Deserialize<UpdateMainPluginRequestData>();
            var response = new UpdateResponseData();
            try
            {
                var isInstance = request.Method == ConsoleAppMethod.UpdateInstance;
                var archiveUrl = $"{data.RepoUrl.TrimEnd('/')}/{(isInstance ? "instance" : "main")}_{data.Version}.zip";
                var target = isInstance ? Path.Combine(data.LocalPath, $"instance_{data.Version}") : data.LocalPath;

                Console.WriteLine($"[INFO] Downloading {archiveUrl}");
                using (var client = new HttpClient())
                using (var archive = new ZipArchive(new MemoryStream(client.GetByteArrayAsync(archiveUrl).Result)))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var path = Path.Combine(target, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        entry.ExtractToFile(path, true);
                    }
                }
                Console.WriteLine($"[INFO] Unpacked into {target}");

                if (!isInstance && data.RestartAfterUpdate)
                {
                    Console.WriteLine($"[WARN] Restart of iikoFront (process {data.FrontProcessId}) is not done by this stand-in");
                }
                Console.WriteLine($"[INFO_MESSAGE] {(isInstance ? "Instance" : "Plug-in")} updated to version {data.Version}");
                response.IsSuccess = true;
            }
            catch (Exception ex)
            {
                response.Message = ex.GetBaseException().Message;
                Console.WriteLine($"[ERROR] {response.Message}");
            }

            Console.WriteLine(JsonSerializer.Serialize(
                new ConsoleAppMessageInfo(ConsoleAppMessageType.Response, request.Method, response), JsonHelper.JsonSerializerOptions));
            return response.IsSuccess ? 0 : 1;
        }
    }
}
