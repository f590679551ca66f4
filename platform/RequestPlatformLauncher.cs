/*
 * Requests the launcher information with a GET to the gapp host and deserializes the reply into
 * response_data, which Launcher keeps as its data. The nested classes mirror the server's JSON, so
 * their field names must match its keys. Creating the object sends the request at once.
 */
using System;
using System.Web;
using UnityEngine;
using JsonFx.Json;

namespace platform
{
    public class RequestPlatformLauncher : RequestPlatform
    {
        [Serializable]
        public class response_data
        {
            public string requestTimestamp;
            public string timestamp;

            public res_appInfo appInfo;
            /// <summary>
            /// Compared with Launcher's service_status names: CheckServiceStatus needs an exact
            /// match, and the other checks use a substring test.
            /// </summary>
            public string serviceStatus;
            public res_clientInfo clientInfo;
            public res_notice[] notice;
            public res_systemBoard[] systemBoard;

            /// <summary>
            /// When this is non-null, CheckMaintenance shows it before the version check runs.
            /// </summary>
            public res_maintenance maintenance;
            public res_maintenance_region[] maintenanceRegion;

            /// <summary>
            /// When true, a maintenance notice lets the user continue instead of loading the "Load"
            /// scene.
            /// </summary>
            public bool isWhiteList;
        }

        [Serializable]
        public class res_appInfo
        {
            public string csUrl;
            public string faqUrl;
            public string policyUrl;
            public string privacyUrl;
            public string termOfUseUrl;
            public string terms1Url;
            public string terms2Url;
            public string terms3Url;
            public string terms4Url;

            public string csKoUrl;
            public string faqKoUrl;
            public string policyKoUrl;
            public string privacyKoUrl;
            public string termOfKoUseUrl;
            public string terms1KoUrl;
            public string terms2KoUrl;
            public string terms3KoUrl;
            public string terms4KoUrl;

            /// <summary>
            /// The App Store and Google market app links are the ones Launcher.DownLoad opens.
            /// </summary>
            public string appStoreMarketAppLink;
            public string appStoreMarketBrowserLink;
            public string appStoreMarketShortUrl;
            public string googleMarketAppLink;
            public string googleMarketBrowserLink;
            public string googleMarketShortUrl;
        }

        [Serializable]
        public class res_serverList
        {
            public string server;
            public string cdn;
        }

        [Serializable]
        public class res_clientInfo
        {
            public res_serverList serverList;
            /// <summary>
            /// The latest client version, compared part by part with Platform's version in
            /// CheckVersion.
            /// </summary>
            public string version;
            public string serviceStatus;
            public string extras;
        }

        [Serializable]
        public class res_notice
        {
            public string title;
            public string content;
            public string contentType;
            public string link;
            public int priority;
        }

        [Serializable]
        public class res_systemBoard
        {
            public string title;
            public string content;
            public string link;
            public int priority;
        }

        [Serializable]
        public class res_maintenance
        {
            public string description;
            /// <summary>
            /// Seconds since the Unix epoch, formatted by Launcher.SetStringTime.
            /// </summary>
            public int startTimestamp;
            public int endTimestamp;

            public res_des_lan descriptionLang;
        }

        [Serializable]
        public class res_maintenance_region
        {
            public string description;
            public int startTimestamp;
            public int endTimestamp;

            public res_des_lan descriptionLang;

            /// <summary>
            /// Each entry looks like "aos:1.2.0" and is matched by Launcher.IsNowOsAndVersion;
            /// region holds the one-letter codes K, A or G.
            /// </summary>
            public string[] version;
            public string[] region;
        }

        /// <summary>
        /// Per-language overrides of description; a null entry falls back to the plain description.
        /// </summary>
        [Serializable]
        public class res_des_lan
        {
            public string ko;
            public string en;
            public string ja;
            public string zh_s;
            public string zh_t;    
        }

        public override string GetUrl()
        {
            return "gapp";
        }

        /// <summary>
        /// Builds launcher/{id}/{os}/info followed by query values. os is ios on the iPhone player
        /// and aos everywhere else, editor included. With id "abc" and version "1.0.0" on Android,
        /// the path begins launcher/abc/aos/info?udid= followed by the device id, and later
        /// contains &amp;clientVersion=1.0.0.
        /// </summary>
        public override string GetCommand()
        {
            string id = Platform.Instance().unique_id;
            string os = "aos";
            string version = Platform.Instance().version;
            if (Application.platform == RuntimePlatform.IPhonePlayer) os = "ios";

            string udid = UnityEngine.SystemInfo.deviceUniqueIdentifier;
            string platformSDKVersion = "1.0.0";
            string deviceModel = UnityEngine.SystemInfo.deviceModel;
            // Commas are removed from the model name before it is put into the query.
            deviceModel = deviceModel.Replace(",", "");
            string locale = "KR";
            string osversion = UnityEngine.SystemInfo.operatingSystem;

            string link = "launcher/" + id + "/" + os 
                + "/info?udid="+udid
                +"&clientVersion="+version
                +"&platformSDKVersion="+platformSDKVersion
                +"&deviceModel="+deviceModel
                +"&locale="+locale
                +"&osversion="+osversion;
            Log.Print(Platform.useDebug, link);
            return link;
        }

        /// <summary>
        /// On success, ret holds the extracted text of the data object.
        /// </summary>
        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            response_data res = JsonFx.Json.JsonReader.Deserialize<response_data>(ret);			
			if (callback != null) callback(code, res);
        }

        /// <summary>
        /// callback is assigned before Request() so that it is already in place when the reply is
        /// routed back.
        /// </summary>
        public RequestPlatformLauncher(Action<PlatformErrorCode.CODE, object> callback)
        {
            bShowBony = false;
            this.callback = callback;
            Request();
        }

        /// <summary>
        /// With GET, ManagerWebRequest sends no form and no headers for this request.
        /// </summary>
        public override ManagerWebRequest.SEND_TYPE GetSendType()
        {
            return ManagerWebRequest.SEND_TYPE.GET;
        }
    }

}
