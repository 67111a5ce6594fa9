/*
 * Base for coroutines that build their own UnityWebRequest. Headers collected by AddHeader are
 * copied onto webRequest by SetHTTPHeaders, which needs webRequest to be set first, and stopping
 * the coroutine disposes the request.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.HTTP
{
    public abstract class BaseWebRequestCoroutine : BaseCoroutine
    {
        protected UnityWebRequest webRequest;
        private Dictionary<string, string> requestHeaders = new Dictionary<string, string>();

        public void AddHeader(string name, string value)
        {
            // A repeated name overwrites the earlier value rather than adding a second header.
            requestHeaders[name] = value;
        }

        protected void SetHTTPHeaders()
        {
            foreach (var pair in requestHeaders)
            {
                webRequest.SetRequestHeader(pair.Key, pair.Value);
            }
        }

        protected override void StopExecution()
        {
            base.StopExecution();
            webRequest?.Dispose();
            webRequest = null;
        }

    }
}
