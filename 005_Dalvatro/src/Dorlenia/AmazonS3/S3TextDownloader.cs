/*
 * Downloads a text object from a presigned URL into the public text field and serves it to later
 * steps through CoroutineProvider<string>. The URL is fixed or read from a provider at start. GET
 * attempts are retried with growing random delays, up to HttpUtility.maxRetry attempts, and stop
 * early on success or a 404. In binary mode the raw bytes are decoded as UTF-16 little-endian when
 * they look like it; otherwise the handler's own text decoding is used. The request stays alive
 * after success until FreeMemory or StopExecution releases it along with the text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;

namespace Dorlenia.AmazonS3
{
    public class S3TextDownloader : BaseWebRequestCoroutine, CoroutineProvider<string>
    {
        string url = null;
        ContentProvider<string> urlProvider = null;
        /// <summary>
        /// Empty until a download finishes; it is set even when the request failed, from whatever
        /// body came back.
        /// </summary>
        public string text = "";

        bool binaryDownload = false;

        public S3TextDownloader(string presignedUrl, bool downloadAsBinary = false)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.binaryDownload = downloadAsBinary;
        }

        public S3TextDownloader(ContentProvider<string> presignedUrlProvider, bool downloadAsBinary = false)
        {
            this.urlProvider = presignedUrlProvider;
            this.binaryDownload = downloadAsBinary;
        }

        /// <summary>
        /// Returns the last downloaded text, or an empty string before any download or after
        /// FreeContent.
        /// </summary>
        public string GetContent()
        {
            return text;
        }

        public void FreeContent()
        {
            text = ""; //might want to destroy the string object, but we can wait until GC does it for us
        }

        /// <summary>
        /// Disposes the kept request and clears the text; StopExecution calls this so that a
        /// cancelled download keeps neither.
        /// </summary>
        public override void FreeMemory()
        {
            if (webRequest != null)
            {
                webRequest.Dispose();
                webRequest = null;
            }
            FreeContent();
        }

        protected override float GetProgress()
        {
            if (webRequest != null)
                return webRequest.downloadProgress;
            else
                return base.GetProgress();
        }

        public override IEnumerator MainCoroutine()
        {
            if (urlProvider != null)
                url = urlProvider.GetContent();
            if (verbose)
                Debug.Log("S3TextDownloader presigned url = " + url);
            if (blocking)
                Debug.LogWarning("blocking mode not supported!");

            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            while (tryCount++ < HttpUtility.maxRetry)
            {
                if (webRequest != null)
                    webRequest.Dispose();
                webRequest = UnityWebRequest.Get(url);
                SetHTTPHeaders();
                yield return webRequest.SendWebRequest();
                if (webRequest.result == UnityWebRequest.Result.Success || webRequest.responseCode == 404)
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url + "\n" + GetHierarchy());
            }

            if (binaryDownload)
            {
                // Fewer than two bytes cannot hold one UTF-16 character, so such bodies become
                // empty text.
                if (webRequest.downloadHandler.data.Length >= 2)
                {
                    if (verbose)
                        Debug.Log("<color=green>binaryDownload</color> first bytes " + webRequest.downloadHandler.data[0] + ", " + webRequest.downloadHandler.data[1]);
                    // The high byte of an ASCII character in UTF-16 little-endian is zero. A body
                    // starting with "A" reads 0x41, 0x00 and is decoded as UTF-16, while a UTF-8
                    // body "AB" reads 0x41, 0x42 and falls to the else branch.
                    if (webRequest.downloadHandler.data[1] == 0)
                        text = Encoding.Unicode.GetString(webRequest.downloadHandler.data);
                    else // sometimes the cloudfront file doesn't get encoded correctly, try to fix it
                    {
                        if (verbose)
                            Debug.Log("<color=green>binaryDownload</color> wrong character format, trying to fix");
                        text = webRequest.downloadHandler.text;
                    }
                }
                else
                {
                    if (verbose)
                        Debug.Log("<color=green>binaryDownload</color> probably empty file, length =" + webRequest.downloadHandler.data.Length);
                    text = "";
                }
            }
            else
                text = webRequest.downloadHandler.text;

            // On failure, including a 404, text already holds the response body decoded above.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
                CallCompletedWithFailure((int)webRequest.responseCode, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
            }
            else
            {
                CallCompletedWithSuccess();
            }
        }

        protected override void StopExecution()
        {
            base.StopExecution();
            FreeMemory();
        }
    }
}
