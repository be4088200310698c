/*
 * Collects facts about the host restaurant, terminal and running front application and exposes
 * them through static read-only properties. SetProps runs the steps in a fixed order. It reads the
 * SDK objects first, which also fill the log and config paths, crm id and application version that
 * later steps use. It then scans the plugin log backward for the SDK version and the cash-server
 * log for the HWID and front process id. Next it sends the HWID and crm id to the partners service
 * and takes the dealer name from the returned HTML. Last, it reads the server URL from config.xml.
 * Every step after the SDK one logs its failures and leaves its fields unset instead of throwing.
 */
using Get.Front.RemarkedPlugin.Abstractions;
using HtmlAgilityPack;
using Resto.Front.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Get.Front.RemarkedPlugin.Helpers
{
    internal static class IikoHelper
    {
        #region Читонутое
        private static readonly IPluginLogger _logger = DependencyInjectionHelper.GetService<IPluginLogger>();
        /// <summary>
        /// Holds a folder name, not a path: the folder that contains the plugin assembly.
        /// SetPropsFromSdk builds the plugin log name from it as plugin-&lt;folder&gt;.log.
        /// </summary>
        private static readonly string _pluginPathName = Path.GetFileName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        /// <summary>
        /// Asked of the host once, when the class is first used, and only passed on through
        /// SupportedSdkVersion.
        /// </summary>
        private static readonly IReadOnlyList<string> _supportedSdkVersions = PluginContext.Integration.GetSupportedApiVersions(true);

        /// <summary>
        /// These paths are derived in SetPropsFromSdk and read by the two log scans and
        /// TrySetIikoServerUrl. They stay null until SetProps runs.
        /// </summary>
        private static string _pluginLogFullName;
        private static string _cashServerLogFullName;
        private static string _iikoFrontConfigFileName;
        private static Guid _restaurantId;
        private static string _restaurantName;
        private static string _departmentCode;
        private static string _legalName;
        private static string _currency;
        private static string _companyName;
        /// <summary>
        /// Nullable. When the host gives no crm id, SetHwidFromLogFile gives up, and the dealer
        /// lookup then fails on the missing HWID.
        /// </summary>
        private static int? _crmId;
        private static string _iikoUid;
        private static Guid _groupId;
        private static string _groupName;
        private static string _groupServiceMode;
        private static Guid _terminalId;
        private static string _terminalName;
        private static bool _isMainTerminal;
        private static string _cultureName;
        private static System.Globalization.CultureInfo _culture;
        private static string _dealerName;
        private static Version _iikoVersion;
        private static string _currentSdkVersion;
        /// <summary>
        /// Both are filled by the cash-server log scan. _frontProcessId stays 0 when no
        /// ParentProcessId entry is found.
        /// </summary>
        private static string _hwid;
        private static int _frontProcessId;
        private static string _iikoServerUrl;

        #endregion

        /// <summary>
        /// These are plain getters over the cached fields. Before SetProps they return default
        /// values (empty Guid, null, false) without error, unlike IikoVersion and
        /// CurrentSdkVersion.
        /// </summary>
        public static Guid RestaurantId => _restaurantId;
        public static string RestaurantName => _restaurantName;
        public static string DepartmentCode => _departmentCode;
        public static string LegalName => _legalName;
        public static string Currency => _currency;
        public static string CompanyName => _companyName;
        public static int? CrmId => _crmId;
        public static string IikoUid => _iikoUid;
        public static Guid GroupId => _groupId;
        public static string GroupName => _groupName;
        public static string GroupServiceMode => _groupServiceMode;
        public static Guid TerminalId => _terminalId;
        public static string TerminalName => _terminalName;
        public static bool IsMainTerminal => _isMainTerminal;
        public static string CultureName => _cultureName;
        public static System.Globalization.CultureInfo Culture => _culture;
        /// <summary>
        /// Throws instead of returning null so that a caller notices SetProps was never run.
        /// </summary>
        public static Version IikoVersion => _iikoVersion ?? throw new NullReferenceException("You must first call the SetProps method");
        /// <summary>
        /// Also throws after SetProps when the plugin log held no "Initialized as ... plugin" line,
        /// because the field is then still empty.
        /// </summary>
        public static string CurrentSdkVersion => string.IsNullOrWhiteSpace(_currentSdkVersion) ? throw new NullReferenceException("You must first call the SetProps method") : _currentSdkVersion;
        public static IReadOnlyList<string> SupportedSdkVersion => _supportedSdkVersions;
        public static string Hwid => _hwid;
        public static string DealerName => _dealerName;
        public static int FrontProcessId => _frontProcessId;
        public static string IikoServerUrl => _iikoServerUrl;

        /// <summary>
        /// SetPropsFromSdk must come first because it sets the paths, crm id and _iikoVersion that
        /// the later steps use. The HWID scan must run before SetDealerName, whose request needs
        /// the HWID. On a repeated call the version and HWID scans return early once their values
        /// are set.
        /// </summary>
        public static async Task SetProps()
        {
            SetPropsFromSdk();
            SetVersionsFromLogFile();
            SetHwidFromLogFile();
            
            await SetDealerName();
            TrySetIikoServerUrl();
        }

        /// <summary>
        /// Copies host data into the cache fields. Unlike the later steps it has no catch, so a
        /// failing host call or an unparseable application version ends SetProps with an exception.
        /// </summary>
        private static void SetPropsFromSdk()
        {
            var restaurant = PluginContext.Operations
                .GetHostRestaurant();

            var terminalsGroup = PluginContext.Operations
                .GetHostTerminalsGroup();

            var terminal = PluginContext.Operations
                .GetHostTerminal();

            var terminalSettings = PluginContext.Operations
                .GetHostTerminalSettings();

            // Cuts the storage path right after its last CashServer segment, so that Logs and
            // config.xml are looked up in that folder.
            var iikoTrimmedPath = TrimPath(PluginContext.Integration
                .GetDataStorageDirectoryPath(), "CashServer");

            _pluginLogFullName = $"{iikoTrimmedPath}Logs/plugin-{_pluginPathName}.log";
            _cashServerLogFullName = $"{iikoTrimmedPath}Logs/cash-server.log";
            _iikoFrontConfigFileName = iikoTrimmedPath + "config.xml";

            _restaurantId = restaurant.DepartmentId;
            _restaurantName = restaurant.Name;

            _groupId = terminalsGroup.Id;
            _groupName = terminalsGroup.Name;
            _groupServiceMode = terminalsGroup.ServiceMode.ToString();

            _terminalId = terminal.Id;
            _terminalName = terminal.Name;
            _isMainTerminal = terminalSettings.IsMainTerminal;
            _cultureName = terminalSettings.UICulture.Name;

            _crmId = restaurant.CrmId;
            _legalName = restaurant.LegalName;
            _currency = restaurant.Currency.ShortName;
            _companyName = restaurant.CompanyName;
            _iikoUid = restaurant.IikoUid;
            _departmentCode = restaurant.DepartmentCode;
            _iikoVersion = Version.Parse(PluginContext.Integration.GetApplicationVersion());
            _culture = terminalSettings.UICulture;
        }

        private static void SetHwidFromLogFile()
        {
            try
            {
                // Already found by an earlier SetProps call, so the whole scan is skipped.
                if (!string.IsNullOrWhiteSpace(_hwid))
                {
                    return;
                }

                if (!_crmId.HasValue)
                {
                    _logger.Warn("Cannot get HWID - crm id is null");
                    return;
                }

                // FileShare.ReadWrite allows opening the file while the cash server keeps writing
                // to it.
                using (var fileStream = new FileStream(_cashServerLogFullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var streamReader = new StreamReader(fileStream, Encoding.UTF8))
                {
                    string line = null;
                    string lastLine = null;

                    // The scan walks from the end of the file one byte at a time. At each newline
                    // byte it tests the pending line, then shifts the two line slots, taking a new
                    // line from the reader.
                    fileStream.Seek(0, SeekOrigin.End);

                    var length = fileStream.Length;

                    while (length > 0)
                    {
                        fileStream.Seek(--length, SeekOrigin.Begin);

                        if (fileStream.ReadByte() == '\n')
                        {
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                // Matches a dollar sign, digits, a dot, digits, another dollar
                                // sign and forty word characters. The whole match, prefix
                                // included, is kept, not only the capture group.
                                var regex = new Regex(@"[$]\d+[.]\d+[$](\w{40})");
                                var match = regex.Match(line);
                                // Only the first match met is stored; later lines never overwrite
                                // it. The process id below follows the same rule.
                                _hwid = match != null && match.Success && string.IsNullOrEmpty(_hwid) ? match.Value : _hwid;

                                // Allows at most five digits, so int.Parse cannot overflow. For
                                // example, "ParentProcessId=4312" has its prefix stripped and 4312
                                // is stored.
                                regex = new Regex(@"ParentProcessId=\d{1,5}");
                                match = regex.Match(line);
                                _frontProcessId = match != null && match.Success && _frontProcessId == 0
                                    ? int.Parse(match.Value.Replace("ParentProcessId=", string.Empty))
                                    : _frontProcessId;

                                // Stops as soon as both values are known; otherwise the scan runs
                                // to the start of the file.
                                if (!string.IsNullOrEmpty(_hwid) && _frontProcessId > 0)
                                {
                                    break;
                                }
                            }

                            line = lastLine;
                            lastLine = streamReader.ReadLine();
                        }
                        else if (length == 0)
                        {
                            // At offset zero no newline precedes the first line, so the slots
                            // shift one final time before the loop ends.
                            line = lastLine;
                            lastLine = streamReader.ReadLine();
                        }
                    }

                    _logger.Info($"iikoFront process id: {(_frontProcessId == 0 ? "Not Found" : _frontProcessId)}");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        private static void SetVersionsFromLogFile()
        {
            try
            {
                // Skips the scan when an earlier call already found the version.
                if (!string.IsNullOrWhiteSpace(_currentSdkVersion))
                {
                    return;
                }

                using (var fileStream = new FileStream(_pluginLogFullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    fileStream.Seek(0, SeekOrigin.End);

                    // Reads 1024-byte chunks from the end towards the start and prepends each one.
                    // The builder therefore always holds the file's tail in its original order.
                    byte[] buffer = new byte[1024];
                    long fileLength = fileStream.Length;
                    StringBuilder reversedBuilder = new StringBuilder();

                    while (fileLength > 0)
                    {
                        long bytesToRead = Math.Min(buffer.Length, fileLength);
                        fileLength -= bytesToRead;
                        fileStream.Seek(fileLength, SeekOrigin.Begin);
                        fileStream.Read(buffer, 0, (int)bytesToRead);

                        string chunk = Encoding.UTF8.GetString(buffer, 0, (int)bytesToRead);
                        reversedBuilder.Insert(0, chunk);

                        // The whole accumulated tail is searched again after each chunk. A line
                        // split across two chunks is therefore found once both chunks have been
                        // read.
                        var message = reversedBuilder.ToString();

                        if (string.IsNullOrWhiteSpace(_currentSdkVersion))
                        {
                            var regex = new Regex(@"Initialized as (V\d?\w+) plugin");
                            var matches = regex.Matches(message);

                            if (matches.Count > 0)
                            {
                                // The last match is the newest initialization entry, and its
                                // capture is lower-cased. For example, "Initialized as V8 plugin"
                                // gives "v8".
                                _currentSdkVersion = matches[matches.Count - 1].Groups[1].Value.ToLower();
                            }
                        }

                        // SetPropsFromSdk has already set _iikoVersion. If it were null, the loop
                        // would read the whole file even after finding the version.
                        if (!string.IsNullOrWhiteSpace(_currentSdkVersion) && _iikoVersion != null)
                        {
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
        }

        /// <summary>
        /// A failed lookup leaves _dealerName null. A page without an h1 sets it to an empty
        /// string.
        /// </summary>
        private static async Task SetDealerName()
        {
            var dealerInfo = await TryGetDealerInfo();
            if (string.IsNullOrWhiteSpace(dealerInfo))
            { 
                _logger.Warn("Cannot set dealer name");
                return;
            }
            _dealerName = TryGetDealerName(dealerInfo);
        }

        /// <summary>
        /// Any failure, including a missing HWID or a non-success status, is logged and turned into
        /// an empty string, which SetDealerName treats as no result.
        /// </summary>
        private static async Task<string> TryGetDealerInfo()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_hwid))
                {
                    throw new Exception("Cannot get dealer info - hwid is null");
                }

                // The crm id goes into the query string as crmId and the HWID as salt.
                var url = $"{SettingsHelper.PartnersUrl}?crmId={_crmId}&salt={_hwid}";
                using (var client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    // The body is read before the status check so that the error message can
                    // include it.
                    var responseContent = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        throw new Exception($"Send request error. Status code '{response.StatusCode}' - {responseContent}");
                    }

                    return responseContent;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Leaves _iikoServerUrl null when loading fails or the element is missing.
        /// </summary>
        private static void TrySetIikoServerUrl()
        {
            try
            {
                var configFile = XDocument.Load(_iikoFrontConfigFileName);
                if (configFile == null)
                {
                    return;
                }

                // Only a direct child of the root element named serverUrl is considered.
                var elementServerUrl = configFile
                    .Root.Element("serverUrl");

                if (elementServerUrl == null)
                {
                    _logger.Error("Failed to get server url - element not found.");
                    return;
                }

                // Lower-cases the value and removes every "resto" substring, so a URL ending in
                // "/resto" ends in "/".
                _iikoServerUrl = elementServerUrl.Value.ToLower().Replace("resto", string.Empty);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to get server url: {ex}");
            }
        }

        /// <summary>
        /// Returns the inner text of the first h1 element on the partners page. A page with no h1,
        /// or any parsing error, is logged and gives an empty string.
        /// </summary>
        private static string TryGetDealerName(string html)
        {
            try
            {
                var doc = new HtmlDocument();
                doc.LoadHtml(html);

                var nodes = doc.DocumentNode
                    .SelectNodes("//h1")
                    .FirstOrDefault();

                if (nodes == null)
                {
                    throw new Exception("Not a single node with the “h1” tag in the html.");
                }

                return nodes.InnerText;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Keeps the path up to and including the last occurrence of folderName and adds a
        /// backslash. For example, "A\CashServer\B" gives "A\CashServer\". The match is on any
        /// substring, not only on whole folder names. When folderName is absent the path comes back
        /// unchanged with no separator added, so names the caller appends join onto its last
        /// segment.
        /// </summary>
        private static string TrimPath(string path, string folderName)
        {
            int lastIndex = path.LastIndexOf(folderName);
            if (lastIndex == -1)
            {
                return path;
            }
            return path.Substring(0, lastIndex + folderName.Length) + "\\";
        }
    }
}
