/*
 * Schedules and cancels Android local notifications by forwarding calls through Unity's Java
 * bridge to a static Java helper class. Each method opens a short-lived handle to that class,
 * invokes one static method with its arguments, and disposes the handle, so no state is kept
 * between calls.
 */
using System;
using UnityEngine;

namespace Quanelio.Android
{
    public sealed class LocalNotificationHelper
    {
        /// <summary>
        /// Groups the arguments before they are flattened into the Java call's argument array.
        /// </summary>
        private sealed class LocalNotificationParams
        {
            public int id;
            public string channel;
            public long delay;
            public string contentTitle;
            public string contentText;
            public string ticker;
            public string soundName;
            public bool vibrate = true;
            public string smallIcon;
        }

        public static void Add(int id, string channel, TimeSpan delay, string contentTitle, string contentText, string soundName, bool vibrate, string smallIcon, string activityName)
        {
            LocalNotificationParams p = new LocalNotificationParams()
            {
                id = id,
                channel = channel, 
                delay = Convert.ToInt64(delay.TotalMilliseconds), 
                contentTitle = contentTitle,
                contentText = contentText,
                ticker = contentText,
                soundName = soundName,
                vibrate = vibrate,
                smallIcon = smallIcon
            };

            using (AndroidJavaClass helper = new AndroidJavaClass("com.quanelio.localnotification.Helper"))
            {
                // Arguments are passed by position, so their order and types must match the Java
                // method's parameters; vibrate is sent as 1 or 0 rather than as a bool.
                helper.CallStatic("Add", new object[] { p.id, p.channel, p.delay, p.contentTitle, p.contentText, p.ticker, p.soundName, p.vibrate ? 1 : 0, p.smallIcon, activityName});
            }
        }

        public static void Cancel(int id)
        {
            using (AndroidJavaClass helper = new AndroidJavaClass("com.quanelio.localnotification.Helper"))
            {
                helper.CallStatic("Cancel", new object[] { id });
            }
        }

        public static void CancelAll()
        {
            using (AndroidJavaClass helper = new AndroidJavaClass("com.quanelio.localnotification.Helper"))
            {
                helper.CallStatic("CancelAll");
            }
        }

    }
}
