/*
 * Fetches the launcher response from the server and runs the startup gates built on it: service
 * status, scheduled maintenance, per-region maintenance and client version. GetLuncher must finish
 * first, because every check reads the shared data field. When a gate applies, its check hands a
 * message and a continuation callback to the game-supplied popup action, then waits on its own
 * bool flag. The continuation either sets that flag so the caller's sequence resumes, or loads the
 * "Load" scene instead. The global and per-region maintenance checks share bWaitMaintenance, so
 * they must run one after another and not at the same time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using platform;

namespace platform
{
    public class Launcher
    {
        /// <summary>
        /// The names are matched through ToString() against the server's serviceStatus string, so
        /// each member's spelling must equal the value the server sends.
        /// </summary>
        enum service_status
        {
            ready,
            qa,
            review,
            optional,
            inflight,
            forced,
            end,
            unregistered,
        }

        /// <summary>
        /// The deserialized launcher response. It is null until GetLuncher's request succeeds, and
        /// it is reset to null each time GetLuncher starts.
        /// </summary>
        public RequestPlatformLauncher.response_data data;

        bool isNotice = false;
        /// <summary>
        /// A check clears its flag when it starts. The flag is set either by the matching Next...
        /// callback or by a branch that needs no user input, and the check's WaitUntil resumes only
        /// once the flag is true.
        /// </summary>
        bool bWaitServiceStatus = false;
        bool bWaitMaintenance = false;
        bool bWaitCheckVersion = false;

        public RequestPlatformLauncher.res_appInfo appInfo { get { return data.appInfo; } }
        public RequestPlatformLauncher.res_clientInfo clientInfo { get { return data.clientInfo; } }

        /// <summary>
        /// Sends the launcher request and yields until data is filled. On a non-OK code only
        /// actionFail runs and data stays null, so the yield keeps waiting; what happens next is up
        /// to actionFail.
        /// </summary>
        public System.Collections.IEnumerator GetLuncher(Action<PlatformErrorCode.CODE, string> actionFail)
        {
            // Clearing data first makes the WaitUntil below wait for this request's answer instead
            // of returning at once on an earlier response.
            data = null;
            // The request object queues itself for sending from its constructor, so nothing else
            // is needed here to send it.
            new RequestPlatformLauncher((code, obj) =>
            {
                if (code == PlatformErrorCode.CODE.OK)
                {
                    data = (obj as RequestPlatformLauncher.response_data);
                    return;
                }
                if (actionFail != null) actionFail(code, "Launcher is not connected");
			});

			yield return new WaitUntil(() => data != null);
        }

        public bool IsData()
        {
            if (data == null) return false;
            return true;
        }

        //========================================================================
        //
        // Check Service Status
        //
        //========================================================================
        public IEnumerator CheckServiceStatus(Action<string, Action> actionPopup)
        {
            // The flag is cleared here so that a value left true by an earlier run cannot skip the
            // wait.
            bWaitServiceStatus = false;

            Log.Print(Platform.useDebug, "========== NOW STATUS:{0} =========", data.serviceStatus);

            // The exact-match branches let optional, inflight, forced, qa and review through with
            // no popup; update handling for optional and forced is done later in CheckVersion. Any
            // other status string reaches the else branch, shows the popup and blocks until
            // NextServiceStatus sets the flag.
            if (data.serviceStatus.CompareTo(service_status.optional.ToString()) == 0)
            {
            }
            else if (data.serviceStatus.CompareTo(service_status.inflight.ToString()) == 0)
            {

            }
            else if (data.serviceStatus.CompareTo(service_status.forced.ToString()) == 0)
            {
            }
            else if (data.serviceStatus.CompareTo(service_status.qa.ToString()) == 0)
            {
                // QA 테스트 상태
            }
            else if (data.serviceStatus.CompareTo(service_status.review.ToString()) == 0)
            {
                // 리뷰 상태
            }

            else
            {
                if (actionPopup != null) actionPopup("Service Status:\n" + data.serviceStatus, NextServiceStatus);
                yield return new WaitUntil(() => bWaitServiceStatus);
            }

            yield return null;
        }

        /// <summary>
        /// When the response carries a maintenance object, shows its localized text and time window
        /// and waits for NextMaintenance. Without one it yields once and returns.
        /// </summary>
        public IEnumerator CheckMaintenance(SystemLanguage appLan, Action<string, Action> actionPopup)
        {
            if (data.maintenance != null)
            {
                bWaitMaintenance = false;

                string str = GetDescription(appLan, data.maintenance.description, data.maintenance.descriptionLang);
                str += "\n";
                str += SetStringTime(data.maintenance.startTimestamp, data.maintenance.endTimestamp);

                actionPopup(str, NextMaintenance);
                yield return new WaitUntil(() => bWaitMaintenance);
            }

            yield return null;
        }

        /// <summary>
        /// Turns two Unix-second timestamps into a parenthesised range in local time, using the
        /// current culture's general date/time pattern, with the end on a second line after "~ ".
        /// </summary>
        string SetStringTime(double start, double end)
        {
            System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Unspecified);
            // ToLocalTime treats an Unspecified DateTime as UTC, so epoch plus seconds is read as
            // UTC and then shifted to the device's zone. For example, a start of 3600 is shown as
            // one hour after the epoch in local time.
            var sStart = epoch.AddSeconds(start).ToLocalTime();
            var str_sStart = string.Format("{0:G}", sStart);

            var sEnd = epoch.AddSeconds(end).ToLocalTime();
            var str_sEnd = string.Format("{0:G}", sEnd);

            return "(" + str_sStart + "\n~ " + str_sEnd + ")";
        }

        /// <summary>
        /// Uses the localized text for Korean, English, Japanese and the two Chinese variants when
        /// that entry is non-null. Any other language, a null entry or a null languageStr falls
        /// back to defaultStr.
        /// </summary>
        string GetDescription(SystemLanguage appLan, string defaultStr, RequestPlatformLauncher.res_des_lan languageStr)
        {
            string str = defaultStr;

            if (languageStr != null)
            {
                if (appLan == SystemLanguage.Korean && languageStr.ko != null) str = languageStr.ko;
                else if (appLan == SystemLanguage.English && languageStr.en != null) str = languageStr.en;
                else if (appLan == SystemLanguage.Japanese && languageStr.ja != null) str = languageStr.ja;
                else if (appLan == SystemLanguage.ChineseSimplified && languageStr.zh_s != null) str = languageStr.zh_s;
                else if (appLan == SystemLanguage.ChineseTraditional && languageStr.zh_t != null) str = languageStr.zh_t;
            }
            return str;
        }

        /// <summary>
        /// Compares the installed version with clientInfo.version part by part and acts only when
        /// the server's version is higher. A status containing forced calls actionDownload, and one
        /// containing optional calls actionOptional with DownLoad and NextCheckVersion. In every
        /// other case it continues at once.
        /// </summary>
        public IEnumerator CheckVersion(string currentBundleVersion, Action<Action> actionDownload, Action<Action, Action> actionOptional)
        {
            if (data.clientInfo != null)
            {
                bWaitCheckVersion = false;

                // 버전 체크
                string[] now_ver_strs = currentBundleVersion.Split('.');
                string[] check_ver_strs = data.clientInfo.version.Split('.');

                List<int> now_ver = new List<int>();
                // Segments that do not parse as integers are skipped, so the numbers after them
                // move up one position in the list.
                for (int count = 0; count < now_ver_strs.Length; count++)
                {
                    int num = 0;
                    if (int.TryParse(now_ver_strs[count], out num))
                    {
                        now_ver.Add(num);
                    }
                }

                List<int> check_ver = new List<int>();
                for (int count = 0; count < check_ver_strs.Length; count++)
                {
                    int num = 0;
                    if (int.TryParse(check_ver_strs[count], out num))
                    {
                        check_ver.Add(num);
                    }
                }

                int compare = 0;
                // The loop stops at the first unequal position, and a missing part counts as 0, so
                // "1.2" equals "1.2.0". For example, "1.2" against "1.10" gives [1,2] and [1,10];
                // position 0 ties, and position 1 gives 2.CompareTo(10) = -1, which means the
                // server is newer.
                for (int count = 0; compare == 0 && count < Math.Max(now_ver.Count, check_ver.Count); count++)
                {
                    compare = (count < now_ver.Count ? now_ver[count] : 0).CompareTo(count < check_ver.Count ? check_ver[count] : 0);
                }

                if (compare < 0)
                {
                    // Unlike CheckServiceStatus, this test is a substring match, so any status
                    // text that contains "forced" takes this branch.
                    if (data.serviceStatus.Contains(service_status.forced.ToString()))
                    {
                        // DownLoad does not set bWaitCheckVersion, so on this path the wait below
                        // stays in place while DownLoad loads the "Load" scene.
                        actionDownload(DownLoad);
                    }
                    else if (data.serviceStatus.Contains(service_status.optional.ToString()))
                    {
                        actionOptional(DownLoad, NextCheckVersion);
                    }
                    else
                    {
                        bWaitCheckVersion = true;
                    }
                }         
                else
                {
                    bWaitCheckVersion = true;
                }

                yield return new WaitUntil(() => bWaitCheckVersion);
            }
            yield return null;
        }

        /// <summary>
        /// Opens the Google market link on Android and the App Store link on every other platform,
        /// editors included, then loads the "Load" scene.
        /// </summary>
        void DownLoad()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                Application.OpenURL(Platform.GetAppInfo().googleMarketAppLink);
            }
            else
            {
                Application.OpenURL(Platform.GetAppInfo().appStoreMarketAppLink);
            }

            SceneManager.LoadScene("Load");
        }

        //========================================================================
        //
        // Check Service Region
        //
        //========================================================================
        public IEnumerator CheckMaintenanceRegion(REGION nowRegion, SystemLanguage appLan, Action<string, Action> actionNotice)
        {
            // Checks each region entry in order, and each entry can block on its own notice before
            // the next one is checked. A null list skips the whole check.
            if(data.maintenanceRegion != null)
            {
                foreach(RequestPlatformLauncher.res_maintenance_region obj in data.maintenanceRegion)
                {
                    yield return _CheckMaintenanceRegion(nowRegion, obj, appLan, actionNotice);
                }
            }
        
            yield return null;
        }

        /// <summary>
        /// Shows an entry's notice only when both the current server region code and one of its
        /// OS/version rules match. The notice and its wait reuse bWaitMaintenance and
        /// NextMaintenance from the global maintenance check.
        /// </summary>
        IEnumerator _CheckMaintenanceRegion(REGION nowRegion, RequestPlatformLauncher.res_maintenance_region region, SystemLanguage appLan, Action<string, Action> actionNotice)
        {
            bool isRegion = false;
            bool isVersion = false;

            foreach(string str in region.region)
            {
                if (GetNowServerRegion(nowRegion) == str) isRegion = true;
            }

            foreach (string str in region.version)
            {
                if (IsNowOsAndVersion(Platform.Instance().version, str)) isVersion = true;
            }

            if(isRegion && isVersion)
            {
                bWaitMaintenance = false;

                string str = GetDescription(appLan, region.description, region.descriptionLang);
                str += "\n";
                str += SetStringTime(region.startTimestamp, region.endTimestamp);

                actionNotice(str, NextMaintenance);
                yield return new WaitUntil(() => bWaitMaintenance);
            }
            yield return null;
        }

        /// <summary>
        /// Matches a rule such as "aos:1.2.0". The text between the first and second colon must
        /// contain the current version as a substring. The text before the first colon must contain
        /// aos (Android player or any editor) or ios (iPhone player). A rule with no colon never
        /// matches.
        /// </summary>
        bool IsNowOsAndVersion(string version, string appVersion)
        {
            string[] strTmp = appVersion.Split(':');

            if (strTmp.Length < 2) return false;
            if (strTmp[1].Contains(version) == false) return false;

            if (strTmp[0].Contains("aos"))
            {
                if(Application.platform == RuntimePlatform.Android || Application.isEditor) return true;
            }
            if (strTmp[0].Contains("ios"))
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer) return true;
            }

            return false;
        }

        /// <summary>
        /// The continuation given to maintenance notices. For whitelisted accounts it releases the
        /// waiting check; for everyone else it loads the "Load" scene and the wait is never
        /// released.
        /// </summary>
        void NextMaintenance()
        {
            if(data.isWhiteList)
            {
                // 화이트 리스트에 포함됬으나 서버상태가 정상이 아니라면 다음으로 이동
                bWaitMaintenance = true;
            }
            else
            {
                SceneManager.LoadScene("Load");
            }
        }

        /// <summary>
        /// The continuation for declining an optional update; it lets CheckVersion finish.
        /// </summary>
        void NextCheckVersion()
        {
            bWaitCheckVersion = true;
        }

        /// <summary>
        /// The continuation for the service-status popup. Only statuses containing qa or review
        /// resume the startup sequence; any other status loads the "Load" scene.
        /// </summary>
        void NextServiceStatus()
        {
            if (data.serviceStatus.Contains(service_status.qa.ToString()) == false
                && data.serviceStatus.Contains(service_status.review.ToString()) == false)
            {
                SceneManager.LoadScene("Load");
            }
            else
            {
                bWaitServiceStatus = true;
            }
        }

        /// <summary>
        /// Maps the region to the one-letter code used in maintenanceRegion entries: KOREA gives K,
        /// ASIA gives A and any other region gives G.
        /// </summary>
        string GetNowServerRegion(REGION nowRegion)
        {
            string str = "G";
            if (nowRegion == REGION.KOREA) str = "K";
            else if (nowRegion == REGION.ASIA) str = "A";
            return str;
        }

        /// <summary>
        /// Needs data to be loaded first. It answers with a substring test for review on
        /// serviceStatus.
        /// </summary>
        public bool IsReviewStatus()
        {
            if(data.serviceStatus.Contains(service_status.review.ToString()) == true)
            { 
                return true;
            }

            return false;
        }
    }
}
