using Data.DTOs;
using Data.Extentions;
using Data.Helpers;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services
{
    internal sealed class ServerConnector : IServerConnector
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

        private readonly IPluginLogger _logger;
        private readonly ISystemHandler _systemHandler;
        private readonly IFileRepositoryService _fileRepositoryService;
        private readonly ClientWebSocket _socket = new ClientWebSocket();
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1);
        private readonly ConcurrentDictionary<string, TaskCompletionSource<ServerMessage>> _requests = new();

        public event EventHandler UpdateRulesChanged;
        public event EventHandler Initialized;

        public ServerConnector(IPluginLogger logger, ISystemHandler systemHandler, IFileRepositoryService fileRepositoryService)
        {
            _logger = logger;
            _systemHandler = systemHandler;
            _fileRepositoryService = fileRepositoryService;

            _ = ConnectAsync();
        }

        public async Task GetPluginsRepoUrls()
        {
            var pluginsRepoUrls = await Request<PluginsRepoUrlsInfo>(nameof(GetPluginsRepoUrls));

            SettingsHelper.PluginRepoPathUrl = pluginsRepoUrls.DownloadPluginUrl;
            SettingsHelper.UpdaterRepoPathUrl = pluginsRepoUrls.DownloadUpdaterUrl;
        }

        public async Task<UpdateRulesInfo> GetUpdateRules()
        {
            return new UpdateRulesInfo(await Request<List<PluginUpdateRuleInfo>>(nameof(GetUpdateRules)));
        }

        public async Task GetUpdateSettings()
        {
            SettingsHelper.ChangeUpdateSettings(await Request<UpdateSettingsInfo>(nameof(GetUpdateSettings)));
        }

        public Task<InstanceConfigurations> GetConfig()
        {
            return Request<InstanceConfigurations>(nameof(GetConfig));
        }

        public Task SendUpdatedConfig(InstanceConfigurations newConfig)
        {
            return Request<object>(nameof(SendUpdatedConfig), newConfig);
        }

        public Task<SetStartedInstanceResponse> SendStartedInstanceVersion(Version instanceVersion)
        {
            return Request<SetStartedInstanceResponse>(nameof(SendStartedInstanceVersion), new { version = instanceVersion });
        }

        private async Task ConnectAsync()
        {
            try
            {
                await _socket.ConnectAsync(new Uri(SettingsHelper.WsUrl), _cancellation.Token);
                _ = ReceiveAsync();

                var (pcName, staticInfo) = _systemHandler.GetSystemInfo();
                await Request<object>("Register", new
                {
                    pluginId = RemarkedPlugin.PluginId,
                    terminalId = SettingsHelper.UseTerminalId ? SettingsHelper.TerminalId : (Guid?)null,
                    tag = SettingsHelper.Tag,
                    systemInfo = new SystemInfo(pcName, staticInfo)
                });

                _logger.Info($"Registered on '{SettingsHelper.WsUrl}'");
                Initialized?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private async Task<T> Request<T>(string method, object data = null)
        {
            var id = Guid.NewGuid().ToString();
            var answer = new TaskCompletionSource<ServerMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            _requests[id] = answer;

            await Send(new ServerMessage { Id = id, Method = method, Data = data });
            if (await Task.WhenAny(answer.Task, Task.Delay(RequestTimeout)) != answer.Task)
            {
                _requests.TryRemove(id, out _);
                throw new TimeoutException($"No answer to '{method}'");
            }

            var message = answer.Task.Result;
            if (message.Error != null)
            {
                throw new InvalidOperationException($"'{method}' failed: {message.Error}");
            }
            return message.Data.Deserialize<T>();
        }

        private async Task Send(ServerMessage message)
        {
            var bytes = JsonSerializer.SerializeToUtf8Bytes(message, JsonHelper.JsonSerializerOptions);

            await _sendLock.WaitAsync();
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, _cancellation.Token);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        private async Task ReceiveAsync()
        {
            var buffer = new byte[65536];
            try
            {
                while (_socket.State == WebSocketState.Open)
                {
                    using (var text = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), _cancellation.Token);
                            text.Write(buffer, 0, result.Count);
                        }
                        while (!result.EndOfMessage);

                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            _logger.Warn($"The server closed the connection: {result.CloseStatusDescription}");
                            return;
                        }

                        var message = JsonSerializer.Deserialize<ServerMessage>(text.ToArray(), JsonHelper.JsonSerializerOptions);
                        if (_requests.TryRemove(message.Id ?? string.Empty, out var answer))
                        {
                            answer.TrySetResult(message);
                        }
                        else
                        {
                            _ = AnswerServer(message);
                        }
                    }
                }
            }
            catch (Exception ex) when (!_cancellation.IsCancellationRequested)
            {
                _logger.Error(ex);
            }
        }

        private async Task AnswerServer(ServerMessage message)
        {
            var answer = new ServerMessage { Id = message.Id, Method = message.Method };
            try
            {
                switch (message.Method)
                {
                    case nameof(UpdateRulesChanged):
                        UpdateRulesChanged?.Invoke(this, EventArgs.Empty);
                        return;
                    case nameof(UpdateConfig):
                        DependencyInjectionHelper.GetService<IPluginInstanceHandler>().UpdateConfig(message.Data.Deserialize<UpdateConfig>().Config);
                        return;
                    case "GetSystemInfo":
                        var (pcName, staticInfo) = _systemHandler.GetSystemInfo();
                        answer.Data = new SystemInfo(pcName, staticInfo, _systemHandler.GetCurrentSystemInfo());
                        break;
                    case "GetDirectoryInfo":
                        answer.Data = _fileRepositoryService.GetDirectoryInfo(((JsonElement)message.Data).GetProperty("path").GetString());
                        break;
                    case "SendFiles":
                        var data = (JsonElement)message.Data;
                        var files = data.GetProperty("files").EnumerateArray().Select(file => file.GetString()).ToList();
                        answer.Data = new { success = await _fileRepositoryService.SendFilesAsync(data.GetProperty("url").GetString(), files) };
                        break;
                    default:
                        throw new NotSupportedException($"Unknown method '{message.Method}'");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                answer.Error = ex.Message;
            }

            await Send(answer);
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _socket.Dispose();
        }
    }
}
