using System.Collections.Generic;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface ISystemHandler
    {
        (string pcName, Dictionary<string, string> staticInfo) GetSystemInfo();
        Dictionary<string, string> GetCurrentSystemInfo();
    }
}
