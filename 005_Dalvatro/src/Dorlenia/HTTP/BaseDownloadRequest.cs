/*
 * Base for coroutines that fetch a URL with either GET or a form POST. The constructor fixes the
 * method and adds a timestamp field to the address. addParameter then sends extra fields to the
 * query or to the form according to that method. MainCoroutine retries transient failures with
 * growing delays and completes with success only for a 2xx response. Stopping the coroutine
 * disposes the live request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace Dorlenia.HTTP
{
    public abstract class BaseDownloadRequest : BaseCoroutine
    {
        protected GenericHTTPRequest request;
        private Type type;
        protected UnityWebRequest webRequest;
        public int status_code;

        /// <summary>
        /// Query field carrying the value TimeUtility.DateTimeToUnixTimeStamp gives for the local
        /// time at construction, so requests built at different times get different addresses.
        /// </summary>
        private const string dummyParamName = "dmy_t";
        private enum Type
        {
            Get, Post
        }

        /// <summary>
        /// Decides whether a failed attempt ends the retry loop. 502 and 503 return false and are
        /// retried, any other 4xx or 5xx returns true, and anything else, such as 0 from a
        /// connection error, returns false. For example 404 gives true, 500 gives true and 503
        /// gives false.
        /// </summary>
        public static bool WebStatusCode_DontRetry(long status_code)
        {
            if (status_code == 502 || status_code == 503)
                return false;
            if (status_code >= 400 && status_code <= 499)
                return true;
            if (status_code >= 500 && status_code <= 599)
                return true;
            return false;
        }

        public static bool WebStatusCode_IsSuccess(long status_code)
        {
            // 200 and 204 count as success; 304 does not.
            return status_code >= 200 && status_code <= 299;
        }

        public BaseDownloadRequest(GetHTTPRequest request)
        {
            this.request = request;
            this.type = Type.Get;
            // Added at construction, so the field is part of the address every retry uses.
            request.addGetField(dummyParamName, TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now).ToString());
        }
        public BaseDownloadRequest(PostHTTPRequest request)
        {
            this.request = request;
            this.type = Type.Post;
            request.addGetField(dummyParamName, TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now).ToString());
        }

        public void addParameter(string key, string value)
        {
            // For GET the field extends the query; for POST it goes into the form that
            // UnityWebRequest.Post encodes into the body.
            switch (type)
            {
                case Type.Get:
                    request.addGetField(key, value);
                    break;
                case Type.Post:
                    request.wwwForm.AddField(key, value);
                    break;
                default:
                    break;
            }
        }

        protected override float GetProgress()
        {
            return webRequest?.downloadProgress ?? base.GetProgress();
        }

        public override IEnumerator MainCoroutine()
        {
            if (verbose)
                Debug.Log("BaseDownloadRequest address = " + request.GetAddress());
            if (blocking)
                Debug.LogWarning("blocking mode not supported!");
            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            // Each attempt disposes the previous request and builds a new one of the stored method
            // from the current address and form.
            while (tryCount++ < HttpUtility.maxRetry)
            {
                webRequest?.Dispose();
                switch (type)
                {
                    case Type.Get:
                        webRequest = UnityWebRequest.Get(request.GetAddress());
                        break;
                    case Type.Post:
                        webRequest = UnityWebRequest.Post(request.GetAddress(), request.wwwForm);
                        break;
                }
                yield return webRequest.SendWebRequest();
                status_code = (int)webRequest.responseCode;
                if (webRequest.result == UnityWebRequest.Result.Success || WebStatusCode_DontRetry(webRequest.responseCode))
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + status_code.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress() + "\n" + GetHierarchy());
            }

            if (webRequest.result != UnityWebRequest.Result.Success)
            { 
                CallCompletedWithFailure(status_code, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress());
            }
            else
            {
                // A request can finish with result Success yet a status outside 200–299, such as a
                // 3xx, and that case is still reported as a failure.
                if (WebStatusCode_IsSuccess(webRequest.responseCode))
                    CallCompletedWithSuccess();
                else
                    CallCompletedWithFailure(status_code, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress());
            }
            webRequest?.Dispose();
            webRequest = null;
        }

        protected override void StopExecution()
        {
            base.StopExecution();
            // Disposing here aborts an attempt that is still in flight when the coroutine is
            // stopped.
            webRequest?.Dispose();
            webRequest = null;
        }

        private void DebugLogTextResponses()
        {
            // Logs the status, the error and every response header of the current request; does
            // nothing once the request has been cleared.
            if (webRequest != null)
            {
                Debug.Log("response code= " + webRequest.responseCode);
                Debug.Log("www.Error= " + webRequest.error);
                foreach (KeyValuePair<string, string> req_header in webRequest.GetResponseHeaders())
                {
                    Debug.Log("responseHeaders:" + req_header.Key+" = "+req_header.Value);
                }
            }
        }

       
    }
}
