using System.Linq;

namespace Data.Helpers
{
    public static class VersionHelper
    {
        public static string EnsureFullVersionFormat(string version)
        {
            var parts = version.Split('.').ToList();
            while (parts.Count < 4)
            {
                parts.Add("0");
            }

            return string.Join(".", parts);
        }
    }
}
