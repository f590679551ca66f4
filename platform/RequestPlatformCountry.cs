/*
 * Looks up the country ISO code for Platform's unique_id. The constructor stores the two callbacks
 * and sends a GET request at once, using the "gapp" URL key. The JSON reply is parsed into
 * response_data, and its isoCode is passed to the callback.
 */
using UnityEngine;
using System;

using JsonFx.Json;

namespace platform
{
    public class RequestPlatformCountry : RequestPlatform 
    {
        [Serializable]
        public class response_data
        {
            public string isoCode;
        }


        public override string GetCommand()
        {
            string uid = Platform.Instance().unique_id;

            // The uid is concatenated into the path as is; for uid abc123 the command is
            // launcher/abc123/isocountrycode?.
            string command = "launcher/" + uid + "/isocountrycode?";

            Log.Print( Platform.useDebug, command );

            return command;
        }

        public override string GetUrl()
        {
            return "gapp";
        }

        public override void CompleteCallback(PlatformErrorCode.CODE code, string ret)
        {
            response_data data;

            data = JsonReader.Deserialize<response_data>(ret);

            // If deserialization yields null, the callback is never invoked for this reply.
            if (data != null)
            {

                Log.Print(Platform.useDebug, "Now isoCode:{0}", data.isoCode);

                if (callback != null)
                {
                    callback(code, data.isoCode);
                }
            }
        }

        public RequestPlatformCountry(Action<PlatformErrorCode.CODE, object> callback, Action failback)
        {
            bShowBony     = false;

            this.callback = callback;
            this.failback = failback;

            Request();
        }

        public override ManagerWebRequest.SEND_TYPE GetSendType()
        {
            return ManagerWebRequest.SEND_TYPE.GET;
        }
    }
}
