/*
 * The base for every server call. Subclasses supply the host name, path, method and reply parsing,
 * fill the form or headers in their constructors, and then call Request, which hands the object to
 * Platform's queue.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace platform
{
    public abstract class RequestPlatform : MonoBehaviour
    {
        public bool bShowBony = true;
        protected Dictionary<string, string> headers = new Dictionary<string, string>();
        protected WWWForm form = new WWWForm();

        public Action<PlatformErrorCode.CODE, object> callback;
        public Action failback;

        /// <summary>
        /// This runs before any subclass constructor, so Platform.Init must already have run or
        /// Platform.Instance() is null here. Headers that a subclass adds come after this app id
        /// header.
        /// </summary>
        public RequestPlatform()
        {
            headers.Clear();
            headers.Add("X-Town-AppId", Platform.Instance().unique_id);
        }

        public Dictionary<string, string> GetHeaders() { return headers; }
        public WWWForm GetForm() { return form; }

        public void Request()
        {
            // Without an initialised Platform, the request is not sent and no callback runs.
            if (Platform.Instance() != null) Platform.Instance().Play(this);
        }

        public abstract string GetUrl();
        public abstract string GetCommand();
        public virtual ManagerWebRequest.SEND_TYPE GetSendType() { return ManagerWebRequest.SEND_TYPE.POST; }

        public abstract void CompleteCallback(PlatformErrorCode.CODE code, string ret);
    }
}
