/*
 * Sends RequestPlatform objects over UnityWebRequest from a queue that a coroutine drains, and
 * routes each reply back. When the reply's JSON code is 0, the text of its data member is cut out
 * and passed to the request's CompleteCallback with OK. A non-zero code goes to
 * PlatformErrorCode.Proc. A network error goes to the request's failback or, if there is none, to
 * the launcher hooks' callBackNetworkFail.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace platform
{
    public class ManagerWebRequest : MonoBehaviour
    {
        public enum SEND_TYPE
        {
            POST,
            GET,
        }

        Queue<RequestPlatform> queueReqs = new Queue<RequestPlatform>();

        /// <summary>
        /// A draining coroutine is started only when the queue is empty at enqueue time; otherwise
        /// the new item waits for the coroutine that is already running.
        /// </summary>
        public void Play(RequestPlatform data)
        {
            if (queueReqs.Count == 0)
            {
                queueReqs.Enqueue(data);
                StartCoroutine(DoRequest());
            }
            else queueReqs.Enqueue(data);
        }

        IEnumerator DoRequest()
        {
            while (queueReqs.Count > 0)
            {
                RequestPlatform req = queueReqs.Dequeue();
                yield return Request(req);
            }
            yield return null;
        }

        IEnumerator Request(RequestPlatform data)
        {
            UnityWebRequest req;

            // POST sends the request's form and its headers, while GET sends neither. Headers such
            // as X-Town-AppId therefore reach the server only on POST requests.
            if (data.GetSendType() == platform.ManagerWebRequest.SEND_TYPE.POST)
            {
                req = UnityWebRequest.Post(GetUrl(data.GetUrl(), data.GetCommand()), data.GetForm());
                Dictionary<string, string> headers = data.GetHeaders();
                foreach (var kv in headers)
                {
                    req.SetRequestHeader(kv.Key, kv.Value);
                }
            }
            else
            {
                req = UnityWebRequest.Get(GetUrl(data.GetUrl(), data.GetCommand()));
            }

            req.downloadHandler = new DownloadHandlerBuffer();
            // The timeout is in seconds.
            req.timeout = 600;

            Log.Print(Platform.useDebug, req.url);

            yield return req.SendWebRequest();

            // Polls until the body is complete, and stops early on a network error or once the
            // request reports done.
            while (req.downloadHandler.isDone == false)
            {
                if (req.isNetworkError || req.isDone) break;
                yield return null;
            }

            string results = req.downloadHandler.text;
            Log.Print(Platform.useDebug, "req results received");

            if (results != null && req.isNetworkError == false)
            {
                response_base res = JsonFx.Json.JsonReader.Deserialize<response_base>(results);

                // A body that deserializes to null is reported to the request as ERROR with no
                // payload.
                if (res == null)
                {
                    data.CompleteCallback(PlatformErrorCode.CODE.ERROR, null);
                }
                else if (res.code != 0)
                {
                    response_error error = JsonFx.Json.JsonReader.Deserialize<response_error>(results);
                    yield return PlatformErrorCode.Proc(data, error);
                }
                else
                {
                    // Takes the value after the first occurrence of the text "data", which must
                    // also be the object's last member. For {"code":0,"data":{"x":1}}, IndexOf
                    // lands on the d, and Substring gives data":{"x":1}}. Starting at 6 drops
                    // data": and a length of Length - 7 drops the final brace, leaving {"x":1}.
                    string find = "data";
                    int index_data = results.IndexOf(find);
                    string result_data_value = results.Substring(index_data);
                    result_data_value = result_data_value.Substring(6, result_data_value.Length - 7);

                    Log.Print(Platform.useDebug, "data received");
                    data.CompleteCallback(PlatformErrorCode.CODE.OK, result_data_value);
                }
            }
            else
            {
                // Network failures and null bodies end here and never reach CompleteCallback.
                if (data.failback != null)
                {
                    data.failback();
                }
                else
                {
                    Platform.Instance().launcherFunction.callBackNetworkFail(PlatformErrorCode.CODE.ERROR, null);
                }
            }
            yield return null;
        }

        string GetUrl(string url, string command)
        {
            if (Platform.Instance().server == SERVER_TYPE.LIVE) return "https://" + url + ".quanelio.example/" + command;
            else if (Platform.Instance().server == SERVER_TYPE.ALPHA) return "https://" + url + "-alpha.quanelio.example/" + command;
            return "https://" + url + "-dev.quanelio.example/" + command;
        }
    }
}
