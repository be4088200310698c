// Stand-in for iikoFront's Resto.Front.Api: the host's operations the plug-in calls, over values the host sets.
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;

namespace Resto.Front.Api
{
    public class OperationService
    {
        public Restaurant Restaurant { get; set; }
        public TerminalsGroup TerminalsGroup { get; set; }
        public Terminal Terminal { get; set; }
        public TerminalSettings TerminalSettings { get; set; }
        public List<(string Caption, Action<(IViewManager, IReceiptPrinter)> Callback)> PluginsMenu { get; } = new();
        public List<string> Messages { get; } = new();

        public Restaurant GetHostRestaurant() => Restaurant;
        public TerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;
        public Terminal GetHostTerminal() => Terminal;
        public TerminalSettings GetHostTerminalSettings() => TerminalSettings;

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager, IReceiptPrinter)> callback)
        {
            var button = (caption, callback);
            lock (PluginsMenu)
            {
                PluginsMenu.Add(button);
            }

            return Disposable.Create(() =>
            {
                lock (PluginsMenu)
                {
                    PluginsMenu.Remove(button);
                }
            });
        }

        public void AddNotificationMessage(string message, string source) => AddMessage("INFO", message, source);

        public void AddWarningMessage(string message, string source) => AddMessage("WARNING", message, source);

        public void AddErrorMessage(string message, string source) => AddMessage("ERROR", message, source);

        private void AddMessage(string kind, string message, string source)
        {
            var text = $"[{kind} message from {source}] {message}";
            lock (Messages)
            {
                Messages.Add(text);
            }
            Console.WriteLine(text);
        }
    }
}
