/*
 * Base for coroutines that POST a form. Subclasses fill the form in PrepareUploadData before any
 * send, and FreeUploadData runs after the last attempt, by default dropping the request. Every
 * result other than Success is retried until maxRetry is reached, and the run completes with
 * success only for status 200.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;

namespace Dorlenia.HTTP
{
    public abstract class BaseUploadRequest : BaseCoroutine
    {
        protected GenericHTTPRequest request;
        private UnityWebRequest webRequest;
        protected const string mimeType = "application/octet-stream";

        public BaseUploadRequest(PostHTTPRequest request)
        {
            this.request = request;
        }

        public void addParameter(string key, string value)
        {
            request.wwwForm.AddField(key, value);
        }

        protected override float GetProgress()
        {
            // Reports upload progress rather than download progress.
            return webRequest?.uploadProgress ?? base.GetProgress();
        }

        protected virtual void PrepareUploadData()
        {

        }
        protected virtual void FreeUploadData()
        {
            request = null;
        }

        public override IEnumerator MainCoroutine()
        {
            try
            {
                // An exception while preparing ends the run as a failure before any request is
                // made.
                PrepareUploadData();
            }
            catch (Exception ex)
            {
                CallCompletedWithFailure(ex);
                yield break;
            }

            int status_code = -1;
            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            // No status stops the retries here, so a 404 is retried just like a dropped
            // connection.
            while (tryCount++ < HttpUtility.maxRetry)
            {
                webRequest = UnityWebRequest.Post(request.GetAddress(), request.wwwForm);
                yield return webRequest.SendWebRequest();
                status_code = (int)webRequest.responseCode;
                if (webRequest.result == UnityWebRequest.Result.Success)
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + status_code.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress() + "\n" + GetHierarchy());
            }

            // Runs before the result check, which reads only webRequest and status_code, not
            // request.
            FreeUploadData();
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                CallCompletedWithFailure(status_code, string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error);
            }
            else
            {
                // Only exactly 200 counts, so a 201 or 204 that reaches this point is reported as
                // a failure.
                if (status_code == 200)
                    CallCompletedWithSuccess();
                else
                    CallCompletedWithFailure(status_code, string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error);
            }
            webRequest = null;
        }
    }
}
