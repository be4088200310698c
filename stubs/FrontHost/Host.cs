// Stand-in for iikoFront, the host program: fills the host API's values and writes the plug-in's log,
// then finds and creates the plug-in's IFrontPlugin class, as iikoFront does.
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace FrontHost
{
    public static class Host
    {
        public const string ApiVersion = "V9";

        public static void Setup(string pluginFolder, string dataFolder)
        {
            var dataStoragePath = Path.GetFullPath(dataFolder).TrimEnd('/') + "/";
            var pluginFolderName = Path.GetFileName(Path.GetFullPath(pluginFolder).TrimEnd('/'));

            PluginContext.Log = new FileLog(Path.Combine(dataStoragePath, "Logs", $"plugin-{pluginFolderName}.log"));
            PluginContext.Log.Info($"Initialized as {ApiVersion} plugin");
            PluginContext.ShutdownReason = null;
            PluginContext.Notifications = new NotificationService();
            PluginContext.Integration = new IntegrationService
            {
                DataStorageDirectoryPath = dataStoragePath,
                ApplicationVersion = "8.9.6021.0",
                SupportedApiVersions = new List<string> { "V8", ApiVersion }
            };
            PluginContext.Operations = new OperationService
            {
                Restaurant = new Restaurant
                {
                    DepartmentId = Guid.Parse("6f1d2a64-6c4f-4bd4-9d52-3a0e7c0d1a01"),
                    Name = "Demo restaurant",
                    CrmId = 1234567,
                    LegalName = "Demo LLC",
                    Currency = new Currency { ShortName = "RUB" },
                    CompanyName = "Demo company",
                    IikoUid = "demo-iiko-uid",
                    DepartmentCode = "001"
                },
                TerminalsGroup = new TerminalsGroup { Id = Guid.Parse("0c9e7f1a-3b5d-4e8a-8f21-5d7a9b3c1e02"), Name = "Hall", ServiceMode = "Common" },
                Terminal = new Terminal { Id = Guid.Parse("a3c1e5f7-9b2d-4f6a-8c0e-1d3f5b7a9c03"), Name = "Terminal 1" },
                TerminalSettings = new TerminalSettings { IsMainTerminal = true, UICulture = CultureInfo.GetCultureInfo("ru-RU") }
            };

            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var path = Path.Combine(pluginFolder, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };
        }

        public static IFrontPlugin CreatePlugin(string pluginFolder)
        {
            var pluginType = Directory.GetFiles(pluginFolder, "*.dll")
                .SelectMany(path => Assembly.LoadFrom(path).GetExportedTypes())
                .First(type => typeof(IFrontPlugin).IsAssignableFrom(type) && !type.IsAbstract);

            return (IFrontPlugin)Activator.CreateInstance(pluginType);
        }
    }
}
