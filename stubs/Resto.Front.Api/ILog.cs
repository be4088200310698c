// Stand-in for iikoFront's Resto.Front.Api: the plug-in's log, written by the host.
using System;

namespace Resto.Front.Api
{
    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }
}
