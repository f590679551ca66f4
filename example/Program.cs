/*
 * Drives a platform SDK from a console host: Main fills seven settings from the arguments over
 * defaults, builds an ExampleLauncher from them, starts Game.Run as a coroutine, then runs engine
 * frames. Run calls the SDK in a fixed order: init and the launcher steps, then the country
 * lookup, guest login, refresh, provider login and account link, then the notification calls. Each
 * request fills a local from its callback, and a WaitUntil holds Run until that local is set. The
 * launcher answers every popup at once and sets failed on a network failure, which ends Main's
 * frame loop.
 */
using System;
using System.Collections;
using UnityEngine;

using platform;
using Quanelio.Android;

namespace example
{
    // The game's side: shows every popup as text and presses its buttons, OK and "later" on an optional update.
    public class ExampleLauncher : PlatformLauncher
    {
        /// <summary>
        /// Set only by callBackNetworkFail; Main's loop tests it before each frame and stops once
        /// it is true, even while Run is still waiting.
        /// </summary>
        public bool failed;
        public SERVER_TYPE server;
        public SystemLanguage language;
        public REGION region;

        /// <summary>
        /// Prints the code both by enum name and as its integer value; Run also calls this itself
        /// when the country lookup fails, so that failure stops Main too.
        /// </summary>
        public override void callBackNetworkFail(PlatformErrorCode.CODE code, string message)
        {
            Console.WriteLine("network failure: {0} ({1}) {2}", code, (int)code, message);
            failed = true;
        }

        public override void actionServiece(string str, Action popup)
        {
            Console.WriteLine("[service popup] " + str);
            popup();
        }

        public override void actionMaintenance(string str, Action popup)
        {
            Console.WriteLine("[maintenance popup] " + str);
            popup();
        }

        public override void actionDownload(Action popup)
        {
            Console.WriteLine("[download popup] a new version must be installed");
            popup();
        }

        public override void actionOptional(Action popupYes, Action popupNo)
        {
            Console.WriteLine("[optional popup] a new version can be installed: later");
            popupNo();
        }

        public override REGION GetRegion() { return region; }
        public override SystemLanguage GetNowLanguage() { return language; }
        public override SERVER_TYPE GetNowServer() { return server; }
    }

    public class Game : MonoBehaviour
    {
        public IEnumerator Run(string id, string version, ExampleLauncher launcher, PROVIDER linkProvider, string linkToken)
        {
            Platform.Init(id, version, launcher, true);

            // Whatever each call returns is yielded to the runner, which runs a yielded
            // IEnumerator to its end and waits on an AsyncOperation before resuming Run; the
            // lambda passes a failure on to the launcher.
            yield return Platform.GetLuncher((code, message) => launcher.callBackNetworkFail(code, message));
            yield return Platform.CheckLuncher();
            yield return Platform.CheckMaintenanceRegion();

            // A null here, such as a missing serverList, throws; the coroutine runner logs the
            // exception and ends Run, and Main then stops because no coroutine is left.
            RequestPlatformLauncher.res_clientInfo clientInfo = Platform.GetClientInfo();
            RequestPlatformLauncher.res_appInfo appInfo = Platform.GetAppInfo();
            Console.WriteLine("client: version {0}, status {1}, server {2}, cdn {3}", clientInfo.version, clientInfo.serviceStatus, clientInfo.serverList.server, clientInfo.serverList.cdn);
            Console.WriteLine("app: Google Play {0}, App Store {1}", appInfo.googleMarketAppLink, appInfo.appStoreMarketAppLink);
            Console.WriteLine("review status: {0}", Platform.IsReviewStatus());

            string country = null;
            // The success callback casts isoCode to string, so a null isoCode leaves country null
            // and the wait below goes on; the failure callback goes through the launcher, setting
            // failed so Main stops.
            new RequestPlatformCountry((code, isoCode) => country = (string)isoCode, () => launcher.callBackNetworkFail(PlatformErrorCode.CODE.ERROR, "country: no answer"));
            yield return new WaitUntil(() => country != null);
            Console.WriteLine("country: " + country);

            RequestPlatformToken.response_data login = null;
            // The as cast gives null when data is not of that type, so the WaitUntil below keeps
            // waiting instead of going on without a login.
            new RequestPlatformToken(PROVIDER.GUEST, null, country, (code, data) => login = data as RequestPlatformToken.response_data);
            yield return new WaitUntil(() => login != null);
            Console.WriteLine("guest login: identity {0}, access token {1}, refresh token {2}", login.identity_id, login.access_token, login.refresh_token);

            RequestPlatformReToken.response_data refreshed = null;
            new RequestPlatformReToken(login.identity_id, (code, data) => refreshed = data as RequestPlatformReToken.response_data);
            yield return new WaitUntil(() => refreshed != null);
            Console.WriteLine("refresh: access token {0}, refresh token {1}", refreshed.access_token, refreshed.refresh_token);

            RequestPlatformToken.response_data provider = null;
            new RequestPlatformTokenProvider(PROVIDER.GOOGLEPLUS, null, country, (code, data) => provider = data as RequestPlatformToken.response_data);
            yield return new WaitUntil(() => provider != null);
            Console.WriteLine("provider login ({0} {1}): identity {2}, access token {3}", provider.provider, provider.provider_identifier, provider.identity_id, provider.access_token);

            bool linked = false;
            // The callback sets linked whatever code comes back, so Run reaches the notification
            // calls after a failed link as well.
            new RequestPlatformLink(linkProvider, linkToken, (code, data) =>
            {
                Console.WriteLine("link {0} {1}: {2} ({3}) {4}", linkProvider, linkToken, code, (int)code, data);
                linked = true;
            });
            yield return new WaitUntil(() => linked);

            LocalNotificationHelper.Add(1, "energy", TimeSpan.FromMinutes(30), "Quanelio", "Your energy is full.", "default", true, "notify_icon", "com.unity3d.player.UnityPlayerActivity");
            LocalNotificationHelper.Cancel(1);
            LocalNotificationHelper.CancelAll();
        }
    }

    public static class Program
    {
        // Arguments: app id, client version, server type, language, region, provider and token to link.
        public static void Main(string[] args)
        {
            // Defaults in argument order; Array.Copy overwrites them from the front, e.g. args
            // {"2002", "1.1.0"} replace only the id and version, and Math.Min drops any argument
            // past the seventh.
            string[] values = { "1001", "1.0.0", "ALPHA", "English", "KOREA", "FACEBOOK", "facebook-token" };
            Array.Copy(args, values, Math.Min(args.Length, values.Length));

            ExampleLauncher launcher = new ExampleLauncher()
            {
                server = Enum.Parse<SERVER_TYPE>(values[2], true),
                language = Enum.Parse<SystemLanguage>(values[3], true),
                region = Enum.Parse<REGION>(values[4], true),
            };

            Game game = new GameObject() { name = "Game" }.AddComponent<Game>();
            game.StartCoroutine(game.Run(values[0], values[1], launcher, Enum.Parse<PROVIDER>(values[5], true), values[6]));

            // Ends when the launcher reports a failure or when RunFrame finds no coroutine left,
            // that is, when Run has finished or was ended by an exception.
            while (launcher.failed == false && MonoBehaviour.RunFrame())
            {
            }
        }
    }
}
