using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Get.Front.RemarkedPlugin.Tests
{
    // Runs the monitoring service stand-in (stubs/MonitoringService) on a free port over a data folder of its own.
    public sealed class MonitoringStandIn : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        public MonitoringStandIn()
        {
            var port = TestServer.FreePort();
            Url = $"http://127.0.0.1:{port}/";
            DataFolder = Path.Combine(Path.GetTempPath(), "remarked-monitoring-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(DataFolder, "files"));
            File.WriteAllText(Path.Combine(DataFolder, "dealers.json"), "{\"1234567\": \"Demo Dealer LLC\"}");

            var configuration = Path.GetFileName(Path.GetDirectoryName(TestHost.PluginFolder.TrimEnd('/')));
            var dll = Path.Combine(TestHost.PluginFolder, "../../../../stubs/MonitoringService/bin", configuration, "net10.0/MonitoringService.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {port} \"{DataFolder}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            _process.OutputDataReceived += (sender, e) =>
            {
                lock (_output)
                {
                    _output.AppendLine(e.Data);
                }
            };
            _process.BeginOutputReadLine();
            WaitFor("Listening on");
        }

        public string Url { get; }
        public string DataFolder { get; }

        public string Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToString();
                }
            }
        }

        public void Type(string command)
        {
            _process.StandardInput.WriteLine(command);
        }

        public void WaitFor(string text)
        {
            TestHost.WaitFor(() => Output.Contains(text), $"'{text}'", () => Output);
        }

        public void Dispose()
        {
            _process.Kill();
        }
    }
}
