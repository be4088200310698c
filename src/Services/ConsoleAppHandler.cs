using Data.Abstractions;
using Data.DTOs;
using Data.Enums;
using Data.Extentions;
using Data.Helpers;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Get.Front.RemarkedPlugin.Services
{
    internal class ConsoleAppHandler : IConsoleAppHandler
    {
        private readonly IPluginLogger _logger;

        public ConsoleAppHandler(IPluginLogger logger)
        {
            _logger = logger;
        }

        public V LaunchConsoleAppUpdater<V>(ConsoleAppMethod method, IConsoleAppMessageData obj) where V : IConsoleAppMessageData
        {
            var data = new ConsoleAppMessageInfo(ConsoleAppMessageType.Request, method, obj);

            var psi = new ProcessStartInfo()
            {
                FileName = SettingsHelper.UpdaterFileFullName,
                RedirectStandardOutput = true,
                Arguments = $"--data \"{EscapeArgument(JsonSerializer.Serialize(data, JsonHelper.JsonSerializerOptions))}\"",
                UseShellExecute = false,
                CreateNoWindow = true,
            };

            using (var p = Process.Start(psi))
            {
                using (var output = p.StandardOutput)
                {
                    while (!p.StandardOutput.EndOfStream)
                    {
                        var line = output?.ReadLine();

                        if(line is null)
                        {
                            _logger.Warn("Line is null");
                        }
                        else
                        {
                            LoggingConsoleMessage(line);

                            if (line.Contains($"\"{method}\"") && line.Contains($"\"{ConsoleAppMessageType.Response}\""))
                            {
                                var response = JsonSerializer.Deserialize<ConsoleAppMessageInfo>(line, JsonHelper.JsonSerializerOptions);

                                if (response?.Data is null)
                                    break;

                                return response.Data.Deserialize<V>();
                            }
                        }
                    }

                    _logger.Warn("Process has exited");
                    return default;
                }
            }
        }

        private static string EscapeArgument(string value)
        {
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", "$1$1");
        }

        private void LoggingConsoleMessage(string message)
        {
            if (message.Contains("[INFO]"))
            {
                _logger.Info(message.Replace("[INFO] ", ""));
            }
            else if (message.Contains("[WARN]"))
            {
                _logger.Warn(message.Replace("[WARN] ", ""));
            }
            else if (message.Contains("[ERROR]"))
            {
                _logger.Error(message.Replace("[ERROR] ", ""));
            }
            else if (message.Contains("[INFO_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[INFO_MESSAGE] ", ""));
                _logger.Info(message);

                PluginContext.Operations.AddNotificationMessage(message, SettingsHelper.PluginName);
            }
            else if (message.Contains("[WARN_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[WARN_MESSAGE] ", ""));
                _logger.Warn(message);

                PluginContext.Operations.AddWarningMessage(message, SettingsHelper.PluginName);
            }
            else if (message.Contains("[ERROR_MESSAGE]"))
            {
                message = GetDecodedString(message.Replace("[ERROR_MESSAGE] ", ""));
                _logger.Error(message);

                PluginContext.Operations.AddErrorMessage(message, SettingsHelper.PluginName);
            }
            else
            {
                _logger.Info(message);
            }
        }

        private string GetDecodedString(string text)
        {
            var textBytes = Encoding.GetEncoding(1251).GetBytes(text);
            return Encoding.GetEncoding("CP866").GetString(textBytes);
        }
    }
}
