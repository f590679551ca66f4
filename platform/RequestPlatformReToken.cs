/*
 * Exchanges the stored refresh token for new tokens with a POST to auth/token, using the
 * refresh_token grant and the identity id. It writes the returned pair back into PlayerPrefs.
 */
using System;
using System.Web;
using UnityEngine;
using JsonFx.Json;

namespace platform
{
    public class RequestPlatformReToken : RequestPlatform
    {
        [Serializable]
        public class response_data
        {
            public string access_token;
            public string refresh_token;
        }

        public enum eFields
        {
            grant_type,             //refresh_token
            refresh_token,
            identity_id,
        }

        public override string GetUrl()
        {
            return "gauth";
        }
        public override string GetCommand()
        {
            return "auth/token";
        }

        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            response_data res = JsonReader.Deserialize<response_data>(ret);
            // The tokens are written only when a callback is set; without one, the reply is parsed
            // and then dropped.
            if (callback != null)
            {
                PlayerPrefs.SetString(Platform.TOKEN, res.access_token);
                PlayerPrefs.SetString(Platform.REFRESH_TOKEN, res.refresh_token);

                callback(code, res);
            }
        }

        public RequestPlatformReToken(string identity_id, Action<PlatformErrorCode.CODE, object> callback)
        {
            form.AddField(eFields.grant_type.ToString(), "refresh_token");
            // Uses the refresh token saved by an earlier login or refresh.
            form.AddField(eFields.refresh_token.ToString(), PlayerPrefs.GetString(Platform.REFRESH_TOKEN));
            form.AddField(eFields.identity_id.ToString(), identity_id);

            this.callback = callback;
            Request();
        }
    }
}
