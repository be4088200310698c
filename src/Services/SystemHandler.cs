/*
 * Gathers machine information as string dictionaries for reporting. A static snapshot (name, CPU,
 * RAM, OS, disks, network adapters, video, BIOS, board) comes from WMI and NetworkInterface. A
 * current snapshot (CPU load, RAM use, volume use, temperature) comes from performance counters,
 * DriveInfo and WMI. Each helper catches its own exceptions and returns "N/A" or an empty list, so
 * one unavailable source does not abort the whole collection. TotalMemory is the only shared
 * state: GetSystemInfo sets it and GetCurrentSystemInfo reads it for the RAM figure.
 */
using Data.Helpers;
using Get.Front.RemarkedPlugin.Abstractions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;

namespace Get.Front.RemarkedPlugin.Services
{
 
    public class SystemHandler : ISystemHandler
    {
        /// <summary>
        /// Total physical memory in bytes, set by GetMemoryInfo; it is 0 until GetSystemInfo has
        /// run.
        /// </summary>
        private double TotalMemory { get; set; }

        public (string pcName, Dictionary<string, string> staticInfo) GetSystemInfo()
        {
            return CollectStaticInfo();
        }

        /// <summary>
        /// Blocks for about a second because CPU usage is sampled over that interval.
        /// </summary>
        public Dictionary<string, string> GetCurrentSystemInfo()
        {
            return CollectDynamicInfo();
        }

       
        private Dictionary<string, string> CollectDynamicInfo()
        {
            var dynamicInfo = new Dictionary<string, string>
            {
                { "CpuUsage", GetCpuUsage() },
                { "RamUsage", GetMemoryUsage() }
            };

            // Keys are numbered per ready volume, e.g. DisksUsage[0] and DisksUsage[1]; a failed
            // drive enumeration adds no keys.
            var diskUsage = GetDiskUsage();
            for (int i = 0; i < diskUsage.Count; i++)
            {
                dynamicInfo.Add($"DisksUsage[{i}]", diskUsage[i]);
            }

            dynamicInfo.Add("Temperature", GetTemperatureInfo());

            return dynamicInfo;
        }
        #region ❂ GetSystemInfo 

        private (string pcName, Dictionary<string, string> staticInfo) CollectStaticInfo()
        {
            Dictionary<string, string> staticInfo = new Dictionary<string, string>();
           

            var pcName = Environment.MachineName;
            staticInfo.Add("Processor", GetWmiInfo("Win32_Processor", "Name"));
            staticInfo.Add("RAM", GetMemoryInfo());
            staticInfo.Add("OS", GetWmiInfo("Win32_OperatingSystem", "Caption,Version"));
            // Physical drives from WMI, stored as Disk[0], Disk[1] and so on.
            var disks = GetDiskInfo();
            for (int i = 0; i < disks.Count; i++)
            {
                staticInfo.Add($"Disk[{i}]", disks[i]);
            }

            // Entries are numbered after filtering, so the Network[i] indices stay contiguous.
            var networkAdapters = GetNetworkAdaptersInfo().Where(x => !string.IsNullOrWhiteSpace(x));
            for (int i = 0; i < networkAdapters.Count(); i++)
            {
                staticInfo.Add($"Network[{i}]", networkAdapters.ElementAt(i));
            }

            staticInfo.Add("VideoController", GetWmiInfo("Win32_VideoController", "Name,AdapterRAM"));
            // Получение информации о материнской плате и BIOS
            staticInfo.Add("Bios", GetWmiInfo("Win32_BIOS", "Manufacturer,Name,Version"));
            staticInfo.Add("Motherboard", GetWmiInfo("Win32_BaseBoard", "Product,Manufacturer,SerialNumber"));
            
            return (pcName, staticInfo);
        }

        /// <summary>
        /// Builds one text block per interface: name, type and status, then the MAC on its own
        /// line. Each unicast address is appended as "  IP: ..." with no separator between
        /// addresses.
        /// </summary>
        private List<string> GetNetworkAdaptersInfo()
        {
            try
            {
                List<string> adapters = new List<string>();
                var interfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (var iface in interfaces)
                {
                    string adapterInfo = $"{iface.Name} ({iface.NetworkInterfaceType}) [Status = {iface.OperationalStatus}]:\n  MAC: {iface.GetPhysicalAddress()}\n";

                    var addresses = iface.GetIPProperties().UnicastAddresses;
                    foreach (var addressInfo in addresses)
                    {
                        adapterInfo += $"  IP: {addressInfo.Address}";
                    }

                    adapters.Add(adapterInfo);
                }
                return adapters;
            }
            catch
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// Reads only the first Win32_ComputerSystem row. Bytes are divided by 1024³, so
        /// 17179869184 becomes "16.00 GB". Returns "N/A" on error and "N/A RAM" when the query
        /// yields no row.
        /// </summary>
        private string GetMemoryInfo()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (var obj in searcher.Get())
                    {
                        TotalMemory = Convert.ToDouble(obj["TotalPhysicalMemory"]);
                        return $"{TotalMemory / (1024 * 1024 * 1024):N2} GB";
                    }
                }
            }
            catch
            {
                return "N/A";
            }

            return "N/A RAM";
        }
        private List<string> GetDiskInfo()
        {
            try
            {
                List<string> disks = new List<string>();
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive"))
                {
                    foreach (var obj in searcher.Get())
                    {
                        double size = Convert.ToDouble(obj["Size"]);
                        disks.Add($"{obj["Model"]}: {size / (1024 * 1024 * 1024):N2} GB");
                    }
                }

                return disks;
            }
            catch
            {
                return new List<string>();
            }
        }
        #endregion ❂ GetSystemInfo 

        #region ❂ GetCurrentSystemInfo 

        /// <summary>
        /// % Processor Time is a rate counter: the first NextValue has nothing to compare with, so
        /// a second reading one second later gives the average load over that second.
        /// </summary>
        private string GetCpuUsage()
        {
            try
            {
                using var cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                cpuCounter.NextValue(); // первый всегда 0
                Thread.Sleep(1000);
                return $"{cpuCounter.NextValue():N1}%";
            }
            catch
            {
                return "N/A";
            }
        }
        /// <summary>
        /// Combines available MB from the counter with TotalMemory converted to MB. A total of
        /// 16384 with 4096 available gives "12,288 MB / 16,384 MB (75.0%)"; the group separator
        /// depends on the culture.
        /// </summary>
        private string GetMemoryUsage()
        {
            try
            {
                using var ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                float available = ramCounter.NextValue();
                double total = TotalMemory / (1024 * 1024);
                double used = total- available;

                return $"{used:N0} MB / {total:N0} MB ({used/total*100:N1}%)";
            }
            catch
            {
                return "N/A";
            }
        }
        /// <summary>
        /// Only ready volumes are included, so empty card readers or disc drives are skipped.
        /// 1024.0 forces floating-point division, e.g. 500 GiB used of 1 TiB prints "500.0GB /
        /// 1024.0GB".
        /// </summary>
        private List<string> GetDiskUsage()
        {
            try
            {
                List<string> disks = new List<string>();
                foreach (var drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                    {
                        long used = drive.TotalSize - drive.TotalFreeSpace;
                        disks.Add($"{drive.Name}: {used / (1024.0 * 1024 * 1024):N1}GB / {drive.TotalSize / (1024.0 * 1024 * 1024):N1}GB");
                    }
                }
                return disks;
            }
            catch
            {
                return new List<string>();
            }
        }
        /// <summary>
        /// properties is both the SELECT list and the comma-separated list read from each row, so
        /// the names must match WMI property names. The non-null values from all rows are joined
        /// with spaces. AdapterRAM is shown in MB and gets no trailing space. No rows, or only null
        /// values, give an empty string.
        /// </summary>
        private string GetWmiInfo(string className, string properties)
        {
            try
            {
                string result = "";
                var searcher = new ManagementObjectSearcher($"SELECT {properties} FROM {className}");

                foreach (var obj in searcher.Get())
                {
                    foreach (string prop in properties.Split(','))
                    {
                        var value = obj[prop.Trim()];
                        if (value != null)
                        {
                            if (prop.Trim() == "AdapterRAM")
                            {
                                result += $"{Convert.ToDouble(value) / (1024 * 1024):N0} MB";
                            }
                            else
                            {
                                result += $"{value} ";
                            }
                        }
                    }
                }
                return result.Trim();
            }
            catch
            {
                return "N/A";
            }
        }
        private string GetTemperatureInfo()
        {
            try
            {
                string result = "";

                using var temp = new ManagementObjectSearcher(@"root\WMI", "SELECT * FROM MSAcpi_ThermalZoneTemperature");
                using var sensors = temp.Get();

                foreach (var sensor in sensors)
                {
                    // CurrentTemperature is reported in tenths of a kelvin, so subtracting 2732
                    // and dividing by 10 gives Celsius: 3032 becomes 30.0°C. Several thermal zones
                    // are space-separated.
                    double celsius = (Convert.ToDouble(sensor["CurrentTemperature"]) - 2732) / 10.0;
                    result += $"{celsius:N1}°C ";
                }


                return result.Trim();
            }
            catch
            {
                return "N/A";
            }
        }

        #endregion ❂ GetCurrentSystemInfo 
    }
}
