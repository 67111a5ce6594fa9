/*
 * Uploads a byte array to a presigned URL with HTTP PUT and reports the last attempt's result
 * through the base completion calls. Failed attempts are retried after growing random delays, up
 * to HttpUtility.maxRetry attempts in all. The URL and the payload can each be fixed at
 * construction or taken from a ContentProvider, and any provider is read once when MainCoroutine
 * starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;

namespace Dorlenia.AmazonS3
{
    public class S3BinaryUploader : BaseWebRequestCoroutine
    {
        string url = null;
        ContentProvider<string> urlProvider = null;
        byte[] toUpload = null;
        ContentProvider<byte[]> toUploadProvider = null;

        public S3BinaryUploader(string presignedUrl, byte[] toUpload)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.toUpload = toUpload;
        }

        public S3BinaryUploader(ContentProvider<string> presignedUrlProvider, byte[] toUpload)
        {
            this.urlProvider = presignedUrlProvider;
            this.toUpload = toUpload;
        }

        /// <summary>
        /// The overloads differ only in which of URL and payload is fixed and which is deferred to
        /// a provider.
        /// </summary>
        public S3BinaryUploader(string presignedUrl, ContentProvider<byte[]> toUpload)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.toUploadProvider = toUpload;
        }

        public S3BinaryUploader(ContentProvider<string> presignedUrlProvider, ContentProvider<byte[]> toUpload)
        {
            this.urlProvider = presignedUrlProvider;
            this.toUploadProvider = toUpload;
        }

        /// <summary>
        /// Tracks the upload fraction, from 0 to 1, rather than the download one.
        /// </summary>
        protected override float GetProgress()
        {
            if (webRequest != null)
                return webRequest.uploadProgress;
            else
                return base.GetProgress();
        }

        public override IEnumerator MainCoroutine()
        {
            if (urlProvider != null)
                url = urlProvider.GetContent();

            // A provider replaces any payload given earlier, so the bytes sent are what the
            // provider holds when the coroutine starts, not at construction.
            if (toUploadProvider != null)
                toUpload = toUploadProvider.GetContent();

            if (verbose)
                Debug.Log("presigned url = " + url);
            if (blocking)
                Debug.LogWarning("blocking mode not supported!");

            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            // Unlike the downloaders, no status code ends the loop early: a 404 or 403 is retried
            // like any other failure. With maxRetry 3, attempts 1 to 3 run, and the warnings show
            // counts 1, 2 and 3.
            while (tryCount++ < HttpUtility.maxRetry)
            {
                // Each attempt makes a new PUT request, since a UnityWebRequest that has been sent
                // cannot be sent again.
                webRequest = UnityWebRequest.Put(url, toUpload);
                SetHTTPHeaders();
                yield return webRequest.SendWebRequest();
                if (webRequest.result == UnityWebRequest.Result.Success)
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url + "\n" + GetHierarchy());
            }
            // After the loop, webRequest holds the last attempt, and its code and error text are
            // passed on as the failure.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
                CallCompletedWithFailure((int)webRequest.responseCode, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
            }
            else
                CallCompletedWithSuccess();
        }
    }
}
