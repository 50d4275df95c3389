// Does the host's part: creates the plug-in, starts it, prints each reminder and stops it on Enter.
using System;
using SmarterNotify.Connector;

namespace LunchTimeExample
{
    public static class Program
    {
        public static void Main()
        {
            INotifyPluginProvider plugin = new LunchTimeReminder();
            Console.WriteLine("IsPluginAvailable: " + plugin.IsPluginAvailable());
            plugin.AddNotification += (sender, e) =>
            {
                foreach (ReminderValuePair pair in e.Notification.ReminderAttributes)
                {
                    Console.WriteLine(pair.Attribute + ": " + pair.Value);
                }
            };
            plugin.StartConnection();
            Console.ReadLine();
            plugin.StopConnection();
        }
    }
}
