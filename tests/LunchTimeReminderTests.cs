// Run under datefudge at a weekday 11:58:00 (see README): the reminder fires only then.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SmarterNotify.Connector;
using Xunit;

namespace LunchTimeExample.Tests
{
    public class LunchTimeReminderTests
    {
        private const string Lead = "This is your two minute lunch reminder. Your restaurant today is ";
        private static readonly string RestaurantsPath = Path.Combine(AppContext.BaseDirectory, "Restaurants.txt");

        private static string Description(ReminderValue reminder)
        {
            return reminder.ReminderAttributes.Single(p => p.Attribute == ReminderValuePair.ReminderAttributes.Description).Value;
        }

        // Runs as many plug-ins at once, as a host does, and returns each one's reminder, or null
        // where none comes.
        private static ReminderValue[] Reminders(int count)
        {
            var reminders = new BlockingCollection<ReminderValue>();
            INotifyPluginProvider[] plugins = Enumerable.Range(0, count).Select(i => (INotifyPluginProvider)new LunchTimeReminder()).ToArray();
            foreach (INotifyPluginProvider plugin in plugins)
            {
                Assert.True(plugin.IsPluginAvailable());
                plugin.AddNotification += (sender, e) => reminders.Add(e.Notification);
                plugin.StartConnection();
            }
            ReminderValue[] raised = Enumerable.Range(0, count).Select(i => reminders.TryTake(out ReminderValue r, 5000) ? r : null).ToArray();
            Task.WaitAll(plugins.Select(p => Task.Factory.StartNew(p.StopConnection, TaskCreationOptions.LongRunning)).ToArray());
            return raised;
        }

        [Fact]
        public void StartedPluginRemindsOfAShippedRestaurant()
        {
            ReminderValue reminder = Reminders(1)[0];
            Assert.Equal(new[] { ReminderValuePair.ReminderAttributes.Description, ReminderValuePair.ReminderAttributes.Body, ReminderValuePair.ReminderAttributes.NotificationCreationTimeUTC },
                reminder.ReminderAttributes.Select(p => p.Attribute));
            string[] names = { "Pizza Place", "Noodle Bar", "Taco Stand", "Burger Joint" };
            Assert.Contains(Description(reminder), names.Select(n => Lead + n));
        }

        [Fact]
        public void PickFollowsTheRestaurantsFileRules()
        {
            string shipped = File.ReadAllText(RestaurantsPath);
            try
            {
                // A later line with the same key replaces the earlier one, a zero weight drops a
                // name and a line of four parts is skipped: only New Place can win.
                File.WriteAllText(RestaurantsPath, "5|Old Place|place\n1|New Place|place\n0|Zero Place\n9|Bad|Place|Line\n");
                Assert.All(Reminders(20), r => Assert.Equal(Lead + "New Place", Description(r)));

                // With no positive weight there is nothing to pick, and no reminder.
                File.WriteAllText(RestaurantsPath, "0|Zero Place\n");
                Assert.Null(Reminders(1)[0]);
            }
            finally
            {
                File.WriteAllText(RestaurantsPath, shipped);
            }
        }

        [Fact]
        public void StopAndStartAgainRemindsOncePerStart()
        {
            var reminders = new BlockingCollection<ReminderValue>();
            INotifyPluginProvider plugin = new LunchTimeReminder();
            plugin.AddNotification += (sender, e) => reminders.Add(e.Notification);
            // A stop before any start does nothing.
            plugin.StopConnection();
            plugin.StartConnection();
            Thread.Sleep(500);
            plugin.StopConnection();
            plugin.StartConnection();
            Assert.True(reminders.TryTake(out _, 5000));
            Assert.False(reminders.TryTake(out _, 2500));

            plugin.StopConnection();
            plugin.StartConnection();
            Assert.True(reminders.TryTake(out _, 5000));
            plugin.StopConnection();
        }
    }
}
