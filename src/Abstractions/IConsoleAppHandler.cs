using Data.Abstractions;
using Data.Enums;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IConsoleAppHandler
    {
        V LaunchConsoleAppUpdater<V>(ConsoleAppMethod method, IConsoleAppMessageData obj) where V : IConsoleAppMessageData;
    }
}
