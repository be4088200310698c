// Stand-in for iikoFront's plug-in log: lines appended to the plug-in's log file and shown on the console.
using Resto.Front.Api;
using System;
using System.IO;

namespace FrontHost
{
    public class FileLog : ILog
    {
        private readonly string _path;

        public FileLog(string path)
        {
            _path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
        }

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void WarnFormat(string format, params object[] args) => Write("WARN", string.Format(format, args));
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");
        public void ErrorFormat(string format, params object[] args) => Write("ERROR", string.Format(format, args));

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff} [{level}] {message}";
            lock (this)
            {
                File.AppendAllText(_path, line + Environment.NewLine);
            }
            Console.WriteLine(line);
        }
    }
}
