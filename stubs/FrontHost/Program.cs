// Stand-in for iikoFront: runs the plug-in in a console; plug-ins menu buttons are pressed by their number.
using Resto.Front.Api;
using System;
using System.Linq;

namespace FrontHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: FrontHost.exe <plug-in folder> <data folder>");
                return 2;
            }

            Host.Setup(args[0], args[1]);
            var plugin = Host.CreatePlugin(args[0]);

            while (PluginContext.ShutdownReason is null)
            {
                var buttons = PluginContext.Operations.PluginsMenu.ToList();
                Console.WriteLine("Plug-ins menu:");
                for (int i = 0; i < buttons.Count; i++)
                {
                    Console.WriteLine($"  {i + 1}. {buttons[i].Caption}");
                }
                Console.WriteLine("Type a button's number, 'close' to close the cafe session, 'quit' to exit.");

                var input = Console.ReadLine()?.Trim();
                if (input is null || input == "quit")
                {
                    break;
                }

                if (input == "close")
                {
                    PluginContext.Notifications.CloseCafeSession();
                }
                else if (int.TryParse(input, out var number) && number > 0 && number <= PluginContext.Operations.PluginsMenu.Count)
                {
                    PluginContext.Operations.PluginsMenu[number - 1].Callback((null, null));
                }
            }

            plugin.Dispose();
            Console.WriteLine("Plug-in disposed");
            return 0;
        }
    }
}
