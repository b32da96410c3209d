// Stand-in for the local-notification plugin (UniLocalNotification) and the device under it: the device
// permits notifications, prints and keeps what is registered, and CancelAll clears it.
using System.Collections.Generic;
using UnityEngine;
using Zenlalio;

public static class UniLocalNotification
{
    static ILocalNotification notification;

    public static bool IsInitialized
    {
        get { return notification != null; }
    }

    public static void Initialize()
    {
        if (notification == null)
        {
            notification = new DeviceLocalNotification();
        }
        notification.Initialize();
    }

    public static bool IsLocalNotificationPermitted()
    {
        return notification.IsNotificationPermitted();
    }

    public static void Register(int delayTime, string message, string title)
    {
        notification.Register(delayTime, message, title);
    }

    public static void CancelAll()
    {
        notification.CancelAll();
    }
}

namespace Zenlalio
{
    public class DeviceLocalNotification : ILocalNotification
    {
        /// <summary>
        /// What the device holds: delay in seconds, message and title.
        /// </summary>
        public static List<(int delayTime, string message, string title)> Registered = new List<(int, string, string)>();

        public void Initialize()
        {
        }

        public bool IsNotificationPermitted()
        {
            return true;
        }

        public void OpenAppSetting()
        {
        }

        public void Register(int delayTime, string message, string title)
        {
            Registered.Add((delayTime, message, title));
            Engine.Out.WriteLine(string.Format("notification in {0}s: {1} {2}", delayTime, title, message));
        }

        public void CancelAll()
        {
            Registered.Clear();
            Engine.Out.WriteLine("notifications cancelled");
        }
    }
}
