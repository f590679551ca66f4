/*
 * Checks that LocalNotificationHelper passes its calls through to the Java helper class, comparing
 * the captured Output line by line.
 */
using System;
using Xunit;

using Quanelio.Android;

namespace tests
{
    public class NotificationTests : SdkTest
    {
        public NotificationTests(PlatformServerFixture server) : base(server)
        {
        }

        [Fact]
        public void NotificationsReachTheJavaHelper()
        {
            // The delays go over as milliseconds (90 s gives 90000, 2 min gives 120000) and the
            // bool as 1 or 0. The message text appears twice in each Add call.
            LocalNotificationHelper.Add(7, "energy", TimeSpan.FromSeconds(90), "Quanelio", "Energy is full.", "default", true, "icon", "Activity");
            LocalNotificationHelper.Add(8, "energy", TimeSpan.FromMinutes(2), "Quanelio", "Come back!", "default", false, "icon", "Activity");
            LocalNotificationHelper.Cancel(7);
            LocalNotificationHelper.CancelAll();

            Assert.Equal("AndroidJavaClass com.quanelio.localnotification.Helper.Add(7, energy, 90000, Quanelio, Energy is full., Energy is full., default, 1, icon, Activity)\n"
                + "AndroidJavaClass com.quanelio.localnotification.Helper.Add(8, energy, 120000, Quanelio, Come back!, Come back!, default, 0, icon, Activity)\n"
                + "AndroidJavaClass com.quanelio.localnotification.Helper.Cancel(7)\n"
                + "AndroidJavaClass com.quanelio.localnotification.Helper.CancelAll()\n", Output);
        }
    }
}
