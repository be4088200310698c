// Stand-in for iikoFront's Resto.Front.Api: the host's integration values, set by the host.
using System.Collections.Generic;

namespace Resto.Front.Api
{
    public class IntegrationService
    {
        public string DataStorageDirectoryPath { get; set; }
        public string ApplicationVersion { get; set; }
        public List<string> SupportedApiVersions { get; set; }

        public string GetDataStorageDirectoryPath() => DataStorageDirectoryPath;
        public string GetApplicationVersion() => ApplicationVersion;
        public IReadOnlyList<string> GetSupportedApiVersions(bool includePreview) => SupportedApiVersions;
    }
}
