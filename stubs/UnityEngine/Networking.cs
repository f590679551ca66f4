// Stand-in for Unity's UnityEngine.Networking: real HTTP through HttpClient. When the environment variable
// WEB_REQUEST_SERVER (e.g. http://127.0.0.1:5080) is set, every request goes there instead, with the URL's own host
// sent as the Host header.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler
    {
        public bool isDone { get; internal set; }
        public string text { get; internal set; }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        readonly HttpMethod method;
        readonly WWWForm form;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Task sending;

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        public int timeout { get; set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get { return sending != null && sending.IsCompleted; } }

        UnityWebRequest(string url, HttpMethod method, WWWForm form)
        {
            this.url = url;
            this.method = method;
            this.form = form;
        }

        /// <summary>
        /// Get and Post here leave downloadHandler null, unlike Unity, which gives each a
        /// DownloadHandlerBuffer, so the caller must set one before sending.
        /// </summary>
        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, HttpMethod.Post, formData);
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request runs on a thread-pool task, unlike Unity, where completion is reported
            // on the main thread; isDone here follows that task.
            sending = Task.Run(Send);
            return new UnityWebRequestAsyncOperation() { task = sending };
        }

        async Task Send()
        {
            try
            {
                Uri target = new Uri(url);
                HttpRequestMessage message = new HttpRequestMessage(method, target);

                string server = Environment.GetEnvironmentVariable("WEB_REQUEST_SERVER");
                if (string.IsNullOrEmpty(server) == false)
                {
                    message.RequestUri = new Uri(new Uri(server), target.PathAndQuery);
                    message.Headers.Host = target.Authority;
                }
                foreach (var kv in headers)
                {
                    message.Headers.TryAddWithoutValidation(kv.Key, kv.Value);
                }
                if (form != null) message.Content = new FormUrlEncodedContent(form.fields);

                using (CancellationTokenSource cancel = new CancellationTokenSource())
                {
                    if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
                    HttpResponseMessage response = await client.SendAsync(message, cancel.Token);
                    downloadHandler.text = await response.Content.ReadAsStringAsync(cancel.Token);
                }
            }
            catch (Exception)
            {
                isNetworkError = true;
            }
            downloadHandler.isDone = true;
        }
    }
}
