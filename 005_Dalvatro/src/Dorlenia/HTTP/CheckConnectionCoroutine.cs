/*
 * Checks reachability by GETting a URL, retrying with growing delays, and exposes the outcome as a
 * bool. The coroutine always completes with success, so whether the URL answered is found only
 * through GetContent. FreeContent disposes the last request but leaves the result in place.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Dorlenia.HTTP
{
    public class CheckConnectionCoroutine : BaseCoroutine, CoroutineProvider<bool>
    {
        private readonly string url;
        private bool isConnected;
        private UnityWebRequest webRequest;



        public CheckConnectionCoroutine(string url)
        {
            this.url = url;
        }

        protected override float GetProgress()
        {
            return webRequest?.downloadProgress ?? base.GetProgress();
        }

        public bool GetContent()
        {
            return isConnected;
        }

        public void FreeContent()
        {
            webRequest?.Dispose();
            webRequest = null;
        }

        public override IEnumerator MainCoroutine()
        {
            if (verbose)
                Debug.Log("checking Connection");
 
            // Reset so that a rerun starts from "not connected".
            isConnected = false;
            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            // Exits on the first Success, or on a connection error once at least two attempts have
            // run. Two connection errors in a row stop after the second, while protocol errors
            // keep retrying up to maxRetry; here the warning is logged before the wait.
            while (tryCount++ < HttpUtility.maxRetry) 
            {
                webRequest = UnityWebRequest.Get(url);
                yield return webRequest.SendWebRequest();
                if (webRequest.result == UnityWebRequest.Result.Success)
                    break;
                if (webRequest.result == UnityWebRequest.Result.ConnectionError && tryCount >= 2)
                {
                    Debug.LogWarning("PING failed, switching to offline mode");
                    break;
                }
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
            }

            // Judged on the last attempt only.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                isConnected = false;
                if (verbose)
                    Debug.Log("Connection check error: " + webRequest.error);
            }
            else
            {
                isConnected = true;
                if (verbose)
                    Debug.Log("Connection check success");
            }
            CallCompletedWithSuccess();
        }
    }
}
