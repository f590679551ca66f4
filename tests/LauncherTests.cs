/*
 * These tests check the launcher flow against the data that the server serves for app 1001. Each
 * test first changes that app's launcher data through server.Edit, which rewrites the file the
 * server reads at every request. It then runs GetLuncher followed by a check step through
 * RunToEnd. RunToEnd returns true only when the flow went on past the last step, so false means
 * the flow stopped. The popup text and scene loads are read back from the captured Output.
 */
using System;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

using platform;

namespace tests
{
    public class LauncherTests : SdkTest
    {
        public LauncherTests(PlatformServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Builds the time range of a maintenance popup: both Unix times in local time with the "G"
        /// format, joined by "\n~ ". It is computed at run time because the text depends on the
        /// machine's time zone and culture; Times(0, 60) gives the epoch and one minute later.
        /// </summary>
        static string Times(long start, long end)
        {
            return "(" + DateTimeOffset.FromUnixTimeSeconds(start).LocalDateTime.ToString("G") + "\n~ " + DateTimeOffset.FromUnixTimeSeconds(end).LocalDateTime.ToString("G") + ")";
        }

        [Fact]
        public void LauncherInfoComesFromTheLaunchersServer()
        {
            // The logged request URL carries the device id and the client version "1.0.0" that
            // SdkTest passes to Platform.Init.
            Assert.True(RunToEnd(Platform.GetLuncher(null)));

            Assert.Contains("https://gapp-dev.quanelio.example/launcher/1001/aos/info?udid=" + SystemInfo.deviceUniqueIdentifier + "&clientVersion=1.0.0", Output);
            Assert.Equal("1.0.0", Platform.GetClientInfo().version);
            Assert.Equal("market://details?id=com.quanelio.game", Platform.GetAppInfo().googleMarketAppLink);
            Assert.False(Platform.IsReviewStatus());
        }

        [Fact]
        public void StatusOutOfServicePopsUpAndLoadsTheScene()
        {
            // With status "end", a service popup is shown and the scene loads, so the flow stops
            // and RunToEnd returns false.
            server.Edit(launcher => launcher["serviceStatus"] = "end");

            Assert.False(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            Assert.Contains("[service popup] Service Status:\nend\nSceneManager.LoadScene Load", Output);
        }

        [Fact]
        public void ReviewStatusGoesOnWithoutPopupAndIsReported()
        {
            server.Edit(launcher => launcher["serviceStatus"] = "review");

            // With status "review", the flow goes on without a popup and the review state is
            // reported.
            Assert.True(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            Assert.DoesNotContain("popup", Output);
            Assert.True(Platform.IsReviewStatus());
        }

        [Fact]
        public void MaintenanceShowsItsTextInTheLanguageWithTimesThenLoadsTheScene()
        {
            // The maintenance window lies in the future, and the Korean language selects the "ko"
            // text over the plain description.
            server.Edit(launcher => launcher["maintenance"] = JObject.Parse("{'description':'Maintenance','startTimestamp':1798761600,'endTimestamp':1798768800,'descriptionLang':{'ko':'정기 점검'}}"));
            launcher.language = SystemLanguage.Korean;

            Assert.False(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            Assert.Contains("[maintenance popup] 정기 점검\n" + Times(1798761600, 1798768800) + "\nSceneManager.LoadScene Load", Output);
        }

        [Fact]
        public void MaintenanceFallsBackToTheDescriptionAndLetsTheWhiteListGoOn()
        {
            server.Edit(launcher =>
            {
                // The window here is long past, yet the popup is still expected. The white list
                // lets the flow go on without a scene load.
                launcher["maintenance"] = JObject.Parse("{'description':'Maintenance','startTimestamp':0,'endTimestamp':60,'descriptionLang':{'ko':'정기 점검'}}");
                launcher["isWhiteList"] = true;
            });
            // There is no "zh" entry in descriptionLang, so the plain description is shown.
            launcher.language = SystemLanguage.ChineseSimplified;

            Assert.True(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            Assert.Contains("[maintenance popup] Maintenance\n" + Times(0, 60), Output);
            Assert.DoesNotContain("LoadScene", Output);
        }

        [Fact]
        public void ForcedNewerVersionOpensGooglePlayAndLoadsTheScene()
        {
            server.Edit(launcher =>
            {
                launcher["serviceStatus"] = "forced";
                // Version 1.1.0 is newer than the client's 1.0.0 and the status is "forced", so
                // the store link opens before the scene loads.
                launcher["clientInfo"]["version"] = "1.1.0";
            });

            Assert.False(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            Assert.Contains("[download popup] a new version must be installed\nApplication.OpenURL market://details?id=com.quanelio.game\nSceneManager.LoadScene Load", Output);
        }

        /// <summary>
        /// Only 1.0.1 with "optional" is both newer than 1.0.0 and in an asking status. 2.0.0 is
        /// newer but "inflight"; 1.0.0 is equal; 0.9.9 and 0.10.1 are older when read part by part.
        /// In every case the flow goes on.
        /// </summary>
        [Theory]
        [InlineData("1.0.1", "optional", "[optional popup]")]
        [InlineData("2.0.0", "inflight", null)]
        [InlineData("1.0.0", "forced", null)]
        [InlineData("0.9.9", "optional", null)]
        [InlineData("0.10.1", "optional", null)]
        public void VersionCheckAsksOnlyForANewerVersionThatIsForcedOrOptional(string version, string status, string popup)
        {
            server.Edit(launcher =>
            {
                launcher["serviceStatus"] = status;
                launcher["clientInfo"]["version"] = version;
            });

            Assert.True(RunToEnd(Platform.GetLuncher(null), Platform.CheckLuncher()));
            if (popup != null) Assert.Contains(popup, Output);
            else Assert.DoesNotContain("popup", Output);
        }

        /// <summary>
        /// Only the first maintenanceRegion entry's region letters and versions are replaced; its
        /// times are kept. The entry applies when the launcher's region matches a letter (K for
        /// KOREA, A for ASIA) and "aos:" plus the client version is listed. GLOBAL against K, an
        /// ios entry, and aos:0.9.0 each fail to match.
        /// </summary>
        [Theory]
        [InlineData(REGION.KOREA, "K", "aos:1.0.0", true)]
        [InlineData(REGION.ASIA, "A", "aos:1.0.0", true)]
        [InlineData(REGION.GLOBAL, "K", "aos:1.0.0", false)]
        [InlineData(REGION.KOREA, "K", "ios:1.0.0", false)]
        [InlineData(REGION.KOREA, "K", "aos:0.9.0", false)]
        public void RegionMaintenanceNeedsTheRegionLetterAndTheOsVersion(REGION region, string letter, string version, bool applies)
        {
            server.Edit(launcher =>
            {
                launcher["maintenanceRegion"][0]["region"] = new JArray(letter);
                launcher["maintenanceRegion"][0]["version"] = new JArray(version);
            });
            launcher.region = region;

            // RunToEnd is false exactly when the region maintenance applies and stops the flow.
            Assert.Equal(applies == false, RunToEnd(Platform.GetLuncher(null), Platform.CheckMaintenanceRegion()));
            if (applies) Assert.Contains("[maintenance popup] Region maintenance\n" + Times(1798761600, 1798768800) + "\nSceneManager.LoadScene Load", Output);
            else Assert.DoesNotContain("popup", Output);
        }
    }
}
