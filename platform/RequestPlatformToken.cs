/*
 * Logs in with a POST to auth/login and stores the returned access and refresh tokens under
 * Platform's PlayerPrefs keys, which later link and refresh requests read.
 */
using System;
using System.Web;
using UnityEngine;
using JsonFx.Json;

namespace platform
{
    public class RequestPlatformToken : RequestPlatform
    {
        [Serializable]
        public class response_data
        {
            public string identity_id;     // uuid
            public string access_token;
            public int expires_in;
            public string refresh_token;
            public string provider;
            public string provider_identifier;

            public string route_country_code;
        }

        public enum eFields
        {
            provider,
            uuid,
            access_token,
            player_id,
            route_country_code,
        }

        public override string GetUrl()
        {
            return "gauth";
        }
        public override string GetCommand()
        {
            return "auth/login";
        }

        /// <summary>
        /// Both tokens are written before the callback runs, so the callback already finds them in
        /// PlayerPrefs. They are written whether or not a callback was given.
        /// </summary>
        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            response_data res = JsonReader.Deserialize<response_data>(ret);

            Log.Print(Platform.useDebug, "identity_id:{0}", res.identity_id);

            PlayerPrefs.SetString(Platform.TOKEN, res.access_token);
            PlayerPrefs.SetString(Platform.REFRESH_TOKEN, res.refresh_token);

            if (callback != null) callback(code, res);
        }

        public RequestPlatformToken(PROVIDER provider, string token, string country, Action<PlatformErrorCode.CODE, object> callback)
        {
            form.AddField(eFields.provider.ToString(), provider.ToString().ToLower());

            // Facebook and Kakao send the provider's access token. Every other provider is
            // identified by the device's unique id, and token is not sent.
            if (provider == PROVIDER.FACEBOOK || provider == PROVIDER.KAKAO)
            {
                form.AddField(eFields.access_token.ToString(), token);
            }
            else
            {
                form.AddField(eFields.uuid.ToString(), SystemInfo.deviceUniqueIdentifier);
            }
            form.AddField(eFields.route_country_code.ToString(), country);
            bShowBony = false;
            this.callback = callback;
            Request();
        }
    }
}
