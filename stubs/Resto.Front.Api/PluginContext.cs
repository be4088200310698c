// Stand-in for iikoFront's Resto.Front.Api (the host API): the host's services, filled by FrontHost or a test.
using System;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static OperationService Operations { get; set; }
        public static IntegrationService Integration { get; set; }
        public static NotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static string ShutdownReason { get; set; }

        public static void Shutdown(string reason)
        {
            ShutdownReason = reason;
            Console.WriteLine($"[SHUTDOWN] {reason}");
        }
    }
}
