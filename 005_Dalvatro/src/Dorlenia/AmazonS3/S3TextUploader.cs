/*
 * Uploads a string to a presigned URL with HTTP PUT, encoding it as UTF-16 little-endian once
 * before the retry loop. The URL and the text can each be fixed or read from a ContentProvider
 * when MainCoroutine starts. Each failed attempt is retried after a growing random delay, up to
 * HttpUtility.maxRetry attempts in all, and the last attempt's status is reported through the base
 * completion calls.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;

namespace Dorlenia.AmazonS3
{
    public class S3TextUploader : BaseWebRequestCoroutine
    {
        string url = null;
        ContentProvider<string> urlProvider = null;
        string toUpload = null;
        ContentProvider<string> toUploadProvider = null;

        public S3TextUploader(string presignedUrl, string toUpload)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.toUpload = toUpload;
        }

        public S3TextUploader(ContentProvider<string> presignedUrlProvider, string toUpload)
        {
            this.urlProvider = presignedUrlProvider;
            this.toUpload = toUpload;
        }

        public S3TextUploader(string presignedUrl, ContentProvider<string> toUpload)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.toUploadProvider = toUpload;
        }

        public S3TextUploader(ContentProvider<string> presignedUrlProvider, ContentProvider<string> toUpload)
        {
            this.urlProvider = presignedUrlProvider;
            this.toUploadProvider = toUpload;
        }

        /// <summary>
        /// Reports the upload fraction, from 0 to 1, or the base value before the first request
        /// exists.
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

            // Text from a provider replaces any text passed in, and it is read at coroutine start.
            if (toUploadProvider != null)
                toUpload = toUploadProvider.GetContent();

            if (verbose)
                Debug.Log("presigned url = " + url);
            if (blocking)
                Debug.LogWarning("blocking mode not supported!");

            // GetBytes writes no byte order mark, so "Hi" becomes the 4 bytes 0x48 0x00 0x69 0x00.
            // That is the shape S3TextDownloader's binary mode checks for through the zero second
            // byte. Encoding once means every retry sends identical bytes.
            byte[] dataToUpload = Encoding.Unicode.GetBytes(toUpload);

            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;

            while (tryCount++ < HttpUtility.maxRetry)
            {
				// A new request is made for each attempt, since a sent UnityWebRequest cannot be
				// reused; every failure status is retried, 404 included.
				webRequest = UnityWebRequest.Put(url, dataToUpload);
				SetHTTPHeaders();
                yield return webRequest.SendWebRequest();
                if (webRequest.result == UnityWebRequest.Result.Success)
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url + "\n" + GetHierarchy());
            }
            // When every attempt failed, tryCount is one past the last attempt, because the loop's
            // final check still increments it; with maxRetry 3 it reads 4. After a success it
            // equals the number of the successful attempt.
            if (verbose)
                Debug.Log("last try " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);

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
