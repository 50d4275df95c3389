/*
 * A plugin that raises a weekday lunch reminder naming a restaurant picked at random from a
 * weighted list. StartConnection launches a background thread whose loop wakes every second and
 * tests the schedule about every 30 seconds. At 11:58 local time on a weekday, at most once per
 * day, it reads Restaurants.txt beside the assembly, draws a restaurant and raises AddNotification
 * with a ReminderValue. The ShouldStop flag is shared between the caller and that thread, and
 * StopConnection clears the loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Reflection;
using SmarterNotify.Connector;

namespace LunchTimeExample
{
    public class LunchTimeReminder : INotifyPluginProvider
    {
        # region LunchIdeas
        /// <summary>
        /// Accepted lines are "weight|name" or "weight|display|key"; lines with any other number of
        /// fields are skipped, and a repeated key keeps its last line.
        /// </summary>
        private void GetLunchSubjectAndBody(out string subject, out string body)
        {
            Dictionary<string, double> weightedRestaurants = new Dictionary<string, double>();
            Dictionary<string, string> weightedNames = new Dictionary<string, string>();
            // The file is reread on every reminder, so edits apply without a restart.
            string[] restNames = File.ReadAllLines(Path.Combine(apppath, "Restaurants.txt"));
            for (int i = 0; i < restNames.Length; i++)
            {
                string line = restNames[i];
                string[] parts = line.Split('|');
                if (parts.Length == 2)
                {
                    weightedRestaurants[parts[1].Trim()] = Convert.ToDouble(parts[0]);
                    weightedNames[parts[1].Trim()] = parts[1].Trim();
                }
                else if (parts.Length == 3)
                {
                    weightedRestaurants[parts[2].Trim()] = Convert.ToDouble(parts[0]);
                    weightedNames[parts[2].Trim()] = parts[1].Trim();
                }
            }
            List<string> strs = new List<string>();
            foreach (KeyValuePair<string, double> kvp in weightedRestaurants)
            {
                // A weight is rounded up to a count of copies: 2.5 gives i = 0, 1, 2, so three
                // entries, while zero or a negative weight gives none.
                for (int i = 0; i < kvp.Value; i++)
                {
                    strs.Add(kvp.Key);
                }
            }
            var randomizer = new Random();
            // With A weighted 3 and B weighted 1, the list is [A, A, A, B], so A wins three draws
            // in four. An empty list makes Next(0) return 0 and the index throw.
            string chosen = strs[randomizer.Next(strs.Count)];
            subject = @"Your restaurant today is " + weightedNames[chosen];
            body = weightedNames[chosen] + @" is the restaurant SmarterNotify randomly chose for today";
        }
        # endregion

        #region helpers
        /// <summary>
        /// This is the folder holding the plugin assembly, not the host's working directory.
        /// </summary>
        private string apppath
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        #endregion //helpers

        #region INotifyPluginProvider implementation
        private bool ShouldStop = false;
        public bool IsPluginAvailable()
        {
            // The plugin always reports itself as available.
            return true;
        }

        public event SmarterNotify.Connector.NotifyHelper.AddNotificationDel AddNotification;
        private Thread bkThread;
        public void StartConnection()
        {
            // The flag is reset so the thread can start again after a stop.
            this.ShouldStop = false;
            bkThread = new Thread(new ThreadStart(ThreadFunc));
            bkThread.IsBackground = true;
            bkThread.Name = "LunchTimeReminder";
            bkThread.Start();
        }

        public void StopConnection()
        {
            // Sets the flag and waits for the thread, which leaves after its current one-second sleep
            // without checking again, so a later start runs one thread and no reminder comes after a stop.
            this.ShouldStop = true;
            bkThread?.Join();
        }

        private void ThreadFunc()
        {
            // MinValue makes the first pass test the schedule at once.
            DateTime nextTimeToCheckForNotifications = DateTime.MinValue;
            // MinValue's date never matches today, so the first eligible day qualifies.
            DateTime LastLunchTimeSent = DateTime.MinValue;
            while (!this.ShouldStop)
            {
                try
                {
                    Thread.Sleep(1000);
                    // Checks come at least 31 seconds apart, so at least one lands inside the
                    // 60-second 11:58 minute.
                    if (!this.ShouldStop && nextTimeToCheckForNotifications < DateTime.UtcNow)
                    {
                        if (DateTime.Now.DayOfWeek != DayOfWeek.Saturday
                            && DateTime.Now.DayOfWeek != DayOfWeek.Sunday
                            && DateTime.Now.Date != LastLunchTimeSent.Date
                            && DateTime.Now.Hour == 11 && DateTime.Now.Minute == 58)
                        {
                            // The day is marked as sent before the work that can throw, so a
                            // failure skips today rather than retrying it.
                            LastLunchTimeSent = DateTime.Now;
                            string subject, body;
                            GetLunchSubjectAndBody(out subject, out body);
                            ReminderValue Notification = new ReminderValue();
                            List<ReminderValuePair> vals = new List<ReminderValuePair>();
                            vals.Add(new ReminderValuePair(ReminderValuePair.ReminderAttributes.Description, @"This is your two minute lunch reminder. " + subject));
                            vals.Add(new ReminderValuePair(ReminderValuePair.ReminderAttributes.Body, body));
                            // The time is stored as text in the current culture's format.
                            vals.Add(new ReminderValuePair(ReminderValuePair.ReminderAttributes.NotificationCreationTimeUTC, DateTime.UtcNow.ToString()));
                            Notification.ReminderAttributes.AddRange(vals);

                            // With no subscribers, the built reminder is dropped.
                            if (null != AddNotification)
                            {
                                AddNotification(this, new NotificationEventArgs() { Notification = Notification });
                            }
                        }
                        // An exception skips this line, so the next pass checks again after the
                        // one-second sleep.
                        nextTimeToCheckForNotifications = DateTime.UtcNow.AddSeconds(30);
                    }
                }
                catch
                {
                }
            }
        }
        #endregion //INotifyPluginProvider implementation
    }
}
