/*
 * Keeps a single persistent game object that owns the Launcher and the ManagerWebRequest
 * component, and exposes them through static calls. Init must run first: it creates the object on
 * first use and records the id, the client version and the game's PlatformLauncher hooks, and
 * requests read these through Instance(). The startup order is GetLuncher, then CheckLuncher, with
 * CheckMaintenanceRegion available once launcher data is present. Before Init, the static calls do
 * nothing or return null or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using platform;

namespace platform
{
    //========================================================================
    //
    // PLATFORM BASE
    //
    //========================================================================
    public class Platform : MonoBehaviour
    {
        /// <summary>
        /// The PlayerPrefs keys for the stored access and refresh tokens. They are written by the
        /// login and re-token requests and read by the link and re-token requests.
        /// </summary>
        public const string TOKEN = "Paltform.ProviderAccessToken";
        public const string REFRESH_TOKEN = "Paltform.ProviderRefreshToken";

        public string unique_id { get; private set; }
        public string version { get; private set; }
        public SERVER_TYPE server { get; private set; }
        public PlatformLauncher launcherFunction { get; private set; }

        Launcher launcher;
        ManagerWebRequest request;
        public static bool useDebug;

        /// <summary>
        /// Set only by Init, so Instance() returns null until Init has run.
        /// </summary>
        static Platform _platform = null;

        public static Platform Instance()
        {
            return _platform;
        }

        /// <summary>
        /// Keeps the object, together with its Launcher data and request queue, across the "Load"
        /// scene loads triggered by Launcher.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }
        private void OnDestroy()
        {
        }

        /// <summary>
        /// A repeat call replaces the id, version, hooks and server type but keeps the existing
        /// Launcher and ManagerWebRequest, so loaded data and queued requests survive.
        /// </summary>
        public void Set(string id, string version, PlatformLauncher platformLauncher)
        {
            unique_id = id;
            this.version = version;

            if (launcher == null) launcher = new Launcher();
            if (request == null) request = _platform.gameObject.AddComponent<ManagerWebRequest>();

            launcherFunction = platformLauncher;
            // The server type is read only here, so a different GetNowServer result has no effect
            // until Set runs again.
            server = platformLauncher.GetNowServer();
        }

        public static void Init(string id, string version, PlatformLauncher platformLauncher, bool debug = false)
        {
            useDebug = debug;
            // useDebug is updated on every call, but the object is created only on the first one.
            if (_platform == null)
            {
                GameObject _platform_object = new GameObject();
                _platform_object.name = "Platform";

                _platform = _platform_object.AddComponent(typeof(Platform)) as Platform;
                DontDestroyOnLoad(_platform);
            }
            _platform.Set(id, version, platformLauncher);
        }

        public static IEnumerator GetLuncher(Action<PlatformErrorCode.CODE, string> actionFail)
        {
            if(_platform != null) yield return _platform.launcher.GetLuncher(actionFail);
        }

        /// <summary>
        /// Runs the service status, maintenance and version checks in that order, and each one
        /// blocks until its popup continuation releases it. If no hooks were given or GetLuncher
        /// has not loaded data, it logs and skips all three.
        /// </summary>
        public static IEnumerator CheckLuncher()
        {
            if (_platform != null)
            {
                if (_platform.launcherFunction != null)
                {
                    if (_platform.launcher.IsData())
                    {
                        SystemLanguage appLanguage = _platform.launcherFunction.GetNowLanguage();

                        // 런쳐 공지 체크 (서비스 정지 공지)
                        yield return _platform.launcher.CheckServiceStatus(_platform.launcherFunction.actionServiece);

                        // 정기 점검 체크 공지
                        yield return _platform.launcher.CheckMaintenance(appLanguage, _platform.launcherFunction.actionMaintenance);

                        // 버전 체크
                        yield return _platform.launcher.CheckVersion(_platform.version, _platform.launcherFunction.actionDownload, _platform.launcherFunction.actionOptional);
                    }
                    else Log.Print(useDebug, "platform launcher data is null");
                }
                else Log.Print(useDebug, "PlatformLauncher is null");
            }
            yield return null;
        }

        /// <summary>
        /// The per-region maintenance check, using the region and language reported by the hooks.
        /// It is skipped until launcher data is present.
        /// </summary>
        public static IEnumerator CheckMaintenanceRegion()
        {
            if (_platform != null && _platform.launcher.IsData())
            {
                SystemLanguage appLanguage = _platform.launcherFunction.GetNowLanguage();
                REGION region = _platform.launcherFunction.GetRegion();
                yield return _platform.launcher.CheckMaintenanceRegion(region, appLanguage, _platform.launcherFunction.actionMaintenance);
            }
        }

        public static bool IsReviewStatus()
        {
            if (_platform != null && _platform.launcher != null)
            {
                return _platform.launcher.IsReviewStatus();
            }

            return false;
        }

        

        public static RequestPlatformLauncher.res_clientInfo GetClientInfo()
        {
            if (_platform != null) return _platform.launcher.clientInfo;

            return null;
        }

        public static RequestPlatformLauncher.res_appInfo GetAppInfo()
        {
            if (_platform != null) return _platform.launcher.appInfo;

            return null;
        }
        //===================================================

        // 리퀘스트 처리
        public void Play(RequestPlatform req)
        {
            // A request is dropped if it arrives before Set has added the component.
            if (request != null) request.Play(req);
        }
    }

}
