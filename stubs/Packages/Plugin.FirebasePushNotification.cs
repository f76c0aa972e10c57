// Stand-in for the Plugin.FirebasePushNotification package (push service): topics are kept, and the
// device stand-in's `push` and `pushopen` commands deliver notifications. Only the members the app calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public IDictionary<string, object> Data { get; set; }
        public string Identifier { get; set; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);
    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);
    public delegate void FirebasePushNotificationErrorEventHandler(object source, FirebasePushNotificationErrorEventArgs e);

    public interface IFirebasePushNotification
    {
        string[] SubscribedTopics { get; }
        void Subscribe(string[] topics);
        void UnsubscribeAll();
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        event FirebasePushNotificationErrorEventHandler OnNotificationError;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => Device;

        internal static readonly DevicePush Device = new DevicePush();
    }

    internal class DevicePush : IFirebasePushNotification
    {
        readonly List<string> _topics = new List<string>();

        public string[] SubscribedTopics => _topics.ToArray();

        /// <summary>
        /// This only records the topics; the real plugin also subscribes with Firebase Cloud
        /// Messaging.
        /// </summary>
        public void Subscribe(string[] topics)
        {
            _topics.AddRange(topics.Except(_topics));
        }

        public void UnsubscribeAll()
        {
            _topics.Clear();
        }

        /// <summary>
        /// OnTokenRefresh and OnNotificationError are never raised here, unlike in the real plugin.
        /// </summary>
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        public event FirebasePushNotificationErrorEventHandler OnNotificationError;

        internal void Receive(IDictionary<string, object> data)
        {
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs { Data = data });
        }

        internal void Open(IDictionary<string, object> data)
        {
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs { Data = data, Identifier = "" });
        }
    }
}
