// Stand-in for the host's connector library, which can't be had here: only the types and members
// that the plug-in and the host example use.
using System;
using System.Collections.Generic;

namespace SmarterNotify.Connector
{
    public interface INotifyPluginProvider
    {
        bool IsPluginAvailable();
        void StartConnection();
        void StopConnection();
        event NotifyHelper.AddNotificationDel AddNotification;
    }

    public static class NotifyHelper
    {
        public delegate void AddNotificationDel(object sender, NotificationEventArgs e);
    }

    public class NotificationEventArgs : EventArgs
    {
        public ReminderValue Notification { get; set; }
    }

    public class ReminderValue
    {
        public List<ReminderValuePair> ReminderAttributes { get; } = new List<ReminderValuePair>();
    }

    public class ReminderValuePair
    {
        public enum ReminderAttributes
        {
            Description,
            Body,
            NotificationCreationTimeUTC
        }

        public ReminderValuePair(ReminderAttributes attribute, string value)
        {
            Attribute = attribute;
            Value = value;
        }

        public ReminderAttributes Attribute { get; }
        public string Value { get; }
    }
}
