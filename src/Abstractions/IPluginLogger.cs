using System;

namespace Get.Front.RemarkedPlugin.Abstractions
{
    public interface IPluginLogger
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(Exception exception);
    }
}
