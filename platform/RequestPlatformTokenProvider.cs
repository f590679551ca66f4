/*
 * Sends the same auth/login request as RequestPlatformToken, reusing its field names and reply
 * type, but does not store the returned tokens. The caller gets the parsed reply and decides what
 * to keep.
 */
using System;
using System.Web;
using UnityEngine;
using JsonFx.Json;

namespace platform
{
    public class RequestPlatformTokenProvider : RequestPlatform
    {
        public override string GetUrl()
        {
            return "gauth";
        }
        public override string GetCommand()
        {
            return "auth/login";
        }

        /// <summary>
        /// The reply is parsed only when a callback is set.
        /// </summary>
        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            if (callback != null)
            {
                RequestPlatformToken.response_data res = JsonReader.Deserialize<RequestPlatformToken.response_data>(ret);
                callback(code, res);
            }
        }

        public RequestPlatformTokenProvider(PROVIDER provider, string token, string country,  Action<PlatformErrorCode.CODE, object> callback)
        {
            form.AddField(RequestPlatformToken.eFields.provider.ToString(), provider.ToString().ToLower());

            // The same provider rule as RequestPlatformToken: Facebook and Kakao send the access
            // token, and all others send the device id.
            if (provider == PROVIDER.FACEBOOK || provider == PROVIDER.KAKAO)
            {
                form.AddField(RequestPlatformToken.eFields.access_token.ToString(), token);
            }
            else
            {
                form.AddField(RequestPlatformToken.eFields.uuid.ToString(), SystemInfo.deviceUniqueIdentifier);
            }
            form.AddField(RequestPlatformToken.eFields.route_country_code.ToString(), country);
            bShowBony = false;
            this.callback = callback;
            Request();
        }
    }
}
