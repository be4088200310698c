using Data;
using Data.Abstractions;
using Data.Enums;
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Helpers;
using Get.Front.RemarkedPlugin.Services.Updaters;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Get.Front.RemarkedPlugin.Services
{
    public sealed class RemarkedPlugin : IFrontPlugin
    {
        private readonly ServiceProvider _serviceProvider;
        private readonly IPluginLogger _logger;
        private readonly Timer _rebootTimer;
        private IServiceScope _scope;
        private IUpdateService _updateService;
        private bool _isInstanceStarted;

        public static Version InstancePluginVersion { get; set; }
        public static LicenseType LicenseType { get; set; }
        public static int PluginId { get; set; }

        public RemarkedPlugin()
        {
            _serviceProvider = CreateServiceProvider();
            DependencyInjectionHelper.ServiceProvider = _serviceProvider;
            _logger = _serviceProvider.GetService<IPluginLogger>();

            SettingsHelper.CheckAndOverrideSettings();

            if (Task.Run(Start).GetAwaiter().GetResult())
            {
                _rebootTimer = new Timer(OnTimer, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
            }
        }

        internal static ServiceProvider CreateServiceProvider()
        {
            return new ServiceCollection()
                .AddSingleton<IikoSdkPluginLoggingService>()
                .AddSingleton<IPluginLogger>(sp => sp.GetService<IikoSdkPluginLoggingService>())
                .AddSingleton<ILoggerService>(sp => sp.GetService<IikoSdkPluginLoggingService>())
                .AddTransient<IExternalServiceClient, ExternalServiceClient>()
                .AddSingleton<ISystemHandler, SystemHandler>()
                .AddSingleton<ILicenseService, LicenseService>()
                .AddSingleton<IConsoleAppHandler, ConsoleAppHandler>()
                .AddSingleton<IFileRepositoryService, FileRepositoryService>()
                .AddScoped<IServerConnector, ServerConnector>()
                .AddScoped<IPluginInstanceHandler, MefPluginInstanceHandler>()
                .AddScoped(CreateUpdateService)
                .BuildServiceProvider();
        }

        private async Task<bool> Start()
        {
            _scope = _serviceProvider.CreateScope();
            DependencyInjectionHelper.ServiceProvider = _scope.ServiceProvider;
            _updateService = null;
            _isInstanceStarted = false;

            await IikoHelper.SetProps();

            var updaterVersion = File.Exists(SettingsHelper.UpdaterFileFullName)
                ? Version.Parse(FileVersionInfo.GetVersionInfo(SettingsHelper.UpdaterFileFullName).FileVersion)
                : null;
            if (await DependencyInjectionHelper.GetService<ILicenseService>().TryCheckLicense(updaterVersion) == (LicenseType)(-1))
            {
                return false;
            }

            _updateService = DependencyInjectionHelper.GetService<IUpdateService>();
            await TryStartInstance();

            return true;
        }

        private async Task TryStartInstance()
        {
            if (_isInstanceStarted || _updateService?.IsInitialized != true)
            {
                return;
            }

            _isInstanceStarted = true;
            try
            {
                await _updateService.TryInit();
                DependencyInjectionHelper.GetService<IPluginInstanceHandler>().TryStartInstance();
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                _updateService.Dispose();
                _isInstanceStarted = false;
            }
        }

        private void OnTimer(object state)
        {
            if (!Monitor.TryEnter(_rebootTimer))
            {
                return;
            }

            try
            {
                if (SettingsHelper.IsNeedReboot)
                {
                    SettingsHelper.ChangeIsNeedRebootProp(false);
                    _logger.Info("Rebooting the plugin");
                    _scope.Dispose();
                    Start().GetAwaiter().GetResult();
                }
                else
                {
                    TryStartInstance().GetAwaiter().GetResult();
                }
            }
            finally
            {
                Monitor.Exit(_rebootTimer);
            }
        }

        private static IUpdateService CreateUpdateService(IServiceProvider serviceProvider)
        {
            if (LicenseType == LicenseType.InfoService)
            {
                return ActivatorUtilities.CreateInstance<StubUpdateService>(serviceProvider);
            }

            if (SettingsHelper.UpdaterType == UpdaterType.Server)
            {
                return ActivatorUtilities.CreateInstance<ServerUpdateService>(serviceProvider);
            }

            return ActivatorUtilities.CreateInstance<RepositoryAutoUpdateService>(serviceProvider);
        }

        public void Dispose()
        {
            _rebootTimer?.Dispose();
            _scope?.Dispose();
            _serviceProvider.Dispose();
        }
    }
}
