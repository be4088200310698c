/*
 * Picks the newest usable plugin instance from versioned folders, loads it through MEF and relays
 * its events to the host. TryStartInstance first calls GetMaxVersionInstanceInfo, which also
 * records InstancePath and InstanceVersion. LoadPlugin then registers an assembly resolver that
 * reads InstancePath, composes the catalog into Instances, and wires and initialises each
 * instance. Execute, UpdateConfig and BeforeReboot afterwards fan out over Instances. The MEF
 * container, catalog and menu button all go into _subscriptions, which Dispose releases after
 * BeforeReboot has detached the handlers and the resolver has been removed.
 */
using Get.Front.RemarkedPlugin.Abstractions;
using Get.Front.RemarkedPlugin.Dtos;
using Get.Front.RemarkedPlugin.EventArguments;
using Get.Front.RemarkedPlugin.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Get.Front.RemarkedPlugin.Services
{
    [Serializable]
    internal class MefPluginInstanceHandler : IPluginInstanceHandler
    {
        private IPluginLogger _logger;
        private IUpdateService _updateService;
        /// <summary>
        /// Holds each IDisposable created during start-up (menu button, container, catalog);
        /// Dispose disposes them in the order they were added.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;
        private AggregateCatalog _catalog;
        private CompositionContainer _container;
        private ResolveEventHandler _assemblyResolve;

        public MefPluginInstanceHandler(IPluginLogger logger, IUpdateService updateService)
        {
            _logger = logger;
            _updateService = updateService;
            _subscriptions = new List<IDisposable>();
        }

        /// <summary>
        /// Filled by ComposeParts in LoadPlugin with the exported IPluginInstance parts found in
        /// the chosen folder; it stays null until then, which is why each consumer checks for null.
        /// </summary>
        [ImportMany]
        public IEnumerable<IPluginInstance> Instances { get; set; }
        public string InstancePath { get; set; }
        public Version InstanceVersion { get ; set; }

        public event EventHandler OnInstanceStarted;
        public event EventHandler<InstanceConfigurations> OnConfigChangedFromInstance;
        public event EventHandler<ConfigInstanceEventArgs> OnNeedConfigInstance;

        public bool TryStartInstance()
        {
            // A null result (no matching folder, or no instance assembly accepted) becomes an
            // exception, so this method either returns true or throws.
            var instanceInfo = GetMaxVersionInstanceInfo()
                ?? throw new InvalidOperationException("Instance is null. REBOOT!");

            LoadPlugin(instanceInfo);

            this.OnInstanceStarted?.Invoke(nameof(IPluginInstanceHandler), null);
            // Clicking the menu button calls Execute; the returned handle goes into _subscriptions
            // so Dispose releases it with the MEF objects.
            _subscriptions.Add(Resto.Front.Api.PluginContext.Operations.AddButtonToPluginsMenu($"{SettingsHelper.PluginName}: {Properties.Resource.Execute}", Execute));

            return true;
        }

        /// <summary>
        /// Scans every DLL in folders under SettingsHelper.LocalPath whose path contains "instance"
        /// (any case). It keeps files whose ProductName also contains "instance" and returns the
        /// folder and file version of the highest one the update service accepts. Ties keep the
        /// first found, since only a strictly greater version replaces the current pick. As a side
        /// effect it sets InstanceVersion, InstancePath and RemarkedPlugin.InstancePluginVersion,
        /// and LoadPlugin's resolver relies on InstancePath.
        /// </summary>
        public KeyValuePair<string, Version>? GetMaxVersionInstanceInfo()
        {
            KeyValuePair<string, Version>? maxVersionAssembly = null;
            var assembliesPaths = new List<string>();

            // x is a full path, so a match anywhere in it counts, not only in the last folder
            // name; errors from reading LocalPath itself are not caught in this method.
            var instancesPaths = Directory.GetDirectories(SettingsHelper.LocalPath)
                .Where(x => x.ToLower().Contains("instance"));
            if (instancesPaths is not { } || !instancesPaths.Any())
            {
                return null;
            }

            foreach (var instancesPath in instancesPaths)
            {
                assembliesPaths.AddRange(Directory.GetFiles(instancesPath, "*.dll"));
            }

            foreach (var assemblyPath in assembliesPaths)
            {
                try
                {
                    var assemblyVersion = FileVersionInfo.GetVersionInfo(assemblyPath);
                    // The version string is normalised before parsing; a malformed one makes
                    // Version.Parse throw, which the catch below logs before moving on to the next
                    // file.
                    var version = Version.Parse(Data.Helpers.VersionHelper.EnsureFullVersionFormat(assemblyVersion.FileVersion));

                    var directoryPath = Path.GetDirectoryName(assemblyPath);
                    var folderName = Path.GetFileName(directoryPath);
                    _logger.Warn($"Folder '{folderName}' contains assembly '{assemblyVersion.InternalName}' ({assemblyVersion.ProductName})[{version}]");

                    if (assemblyVersion.ProductName.ToLower().Contains("instance"))
                    {
                        if (maxVersionAssembly is null || maxVersionAssembly.Value.Value < version)
                        {
                            // A rejected version is skipped without touching the current pick, so
                            // a lower supported one can still win: with 2.0 rejected and 1.5
                            // accepted, the result is 1.5 in either scan order.
                            if (!_updateService.IsSupportCurrentSDK(version))
                            {
                                continue;
                            }

                            InstanceVersion = version;
                            Services.RemarkedPlugin.InstancePluginVersion = version;
                            InstancePath = directoryPath;
                            maxVersionAssembly = new KeyValuePair<string, Version>(directoryPath, version);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error check assembly " + assemblyPath + ": " + ex.Message);
                }
            }

            return maxVersionAssembly;
        }

        private void LoadPlugin(KeyValuePair<string, Version> maxVersionAssembly)
        {
#pragma warning disable S2674
            _assemblyResolve = (sender, args) =>
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string pluginPath = Path.Combine(InstancePath, $"{assemblyName.Name}.dll");

                return File.Exists(pluginPath) ? Assembly.LoadFile(pluginPath) : null;
            };
            // Registered before the catalog is created so dependencies of the instance assemblies
            // can be found while MEF loads and composes them.
            AppDomain.CurrentDomain.AssemblyResolve += _assemblyResolve;
#pragma warning restore S2674

            _logger.Info($"Using instance[{maxVersionAssembly.Value}] from '{Path.GetFileName(InstancePath)}'");

            // Uses the folder chosen by GetMaxVersionInstanceInfo; only DLLs directly in that
            // folder are scanned.
            var directoryCatalog = new DirectoryCatalog(maxVersionAssembly.Key);

            _catalog = new AggregateCatalog(directoryCatalog);

            _container = new CompositionContainer(_catalog);

            // Satisfies this object's imports, which is what sets Instances.
            AttributedModelServices.ComposeParts(_container, this);

            _subscriptions.Add(_container);
            _subscriptions.Add(_catalog);


            if (this.Instances == null)
            {
                return;
            }
            // Handlers are attached before Init so events raised during initialisation already
            // reach the host.
            foreach (var instance in this.Instances)
            {
                instance.OnRequestRebootFromInstance += OnRequestRebootFromInstance;
                instance.OnConfigChangedFromInstance += ConfigChangedFromInstance;
                instance.OnNeedConfigInstance += NeedConfigInstance;

                instance.Init();
            }
        }
        private void ConfigChangedFromInstance(object sender, InstanceConfigurations e) => OnConfigChangedFromInstance?.Invoke(sender, e);
        private void NeedConfigInstance(object sender, ConfigInstanceEventArgs e) => OnNeedConfigInstance?.Invoke(sender, e);

        /// <summary>
        /// Passes the instance's reboot flag straight to the settings.
        /// </summary>
        private void OnRequestRebootFromInstance(object sender, bool e)
        {
            SettingsHelper.ChangeIsNeedRebootProp(e);
        }

        /// <summary>
        /// Runs Execute on each instance in turn; the try wraps the whole loop, so the first
        /// exception is logged and the remaining instances are not run for that click.
        /// </summary>
        public void Execute((Resto.Front.Api.UI.IViewManager viewManager, Resto.Front.Api.IReceiptPrinter receiptPrinter) tuple)
        {
            try
            {
                if (this.Instances == null)
                {
                    return;
                }
                foreach (var instance in this.Instances)
                {
                    instance.Execute();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// Pushes the new configuration to each instance; unlike Execute, exceptions here propagate
        /// to the caller.
        /// </summary>
        public void UpdateConfig(InstanceConfigurations newConfig)
        {
            if (Instances == null)
            {
                return;
            }

            foreach (var instance in Instances)
            {
                instance.UpdateConfig(newConfig);
            }
        }

        /// <summary>
        /// Detaches all three handlers from every instance, then notifies only the instances not
        /// already stopped, passing the sender name through.
        /// </summary>
        public void BeforeReboot(string sender)
        {
            if (Instances != null && Instances.Any() == true)
            {
                foreach (var instance in Instances)
                {
                    instance.OnConfigChangedFromInstance -= ConfigChangedFromInstance;
                    instance.OnRequestRebootFromInstance -= OnRequestRebootFromInstance;
                    instance.OnNeedConfigInstance -= NeedConfigInstance;

                    if (!instance.IsStopped)
                    {
                        instance.BeforeReboot(sender);
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: instances are notified while the resolver is still registered, then the
        /// resolver is removed and the container, catalog and button are disposed.
        /// </summary>
        public void Dispose()
        {
            this.BeforeReboot(nameof(Dispose));
            AppDomain.CurrentDomain.AssemblyResolve -= _assemblyResolve;
            _subscriptions?.ForEach(s => s?.Dispose());
        }
    }
}
