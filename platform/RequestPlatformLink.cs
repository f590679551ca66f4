/*
 * Links a provider account with a POST to auth/link on the gauth host, sending the stored access
 * token as a header. The reply is not parsed: the callback receives the raw data text.
 */
using System;
using System.Text;
using UnityEngine;

namespace platform
{
    public class RequestPlatformLink : RequestPlatform
    {
        public enum eFields
        {
            provider,
            uuid,
            access_token,
            player_id,
        }

        public override string GetUrl()
        {
            return "gauth";
        }
        public override string GetCommand()
        {
            return "auth/link";
        }

        /// <summary>
        /// ret is null when this is called from PlatformErrorCode.Proc.
        /// </summary>
        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            if (callback != null)
            {
                callback(code, ret);
            }
        }

        public RequestPlatformLink(PROVIDER provider, string accesstoken, Action<PlatformErrorCode.CODE, object> callback)
        {
            // Reads the token saved under Platform.TOKEN by an earlier login.
            headers.Add("X-Town-Token", PlayerPrefs.GetString(Platform.TOKEN));

            // Provider names are sent in lower case, so FACEBOOK becomes facebook.
            form.AddField(eFields.provider.ToString(), provider.ToString().ToLower());
            form.AddField(eFields.uuid.ToString(), SystemInfo.deviceUniqueIdentifier);
            form.AddField(eFields.access_token.ToString(), accesstoken);

            Log.Print(Platform.useDebug, "RequestPlatformLink");
            this.callback = callback;
            Request();
        }
    }

}
