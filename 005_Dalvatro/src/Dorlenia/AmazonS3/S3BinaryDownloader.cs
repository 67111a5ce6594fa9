/*
 * Downloads one file from a presigned URL straight to disk, optionally through an encrypting
 * download handler, and reports success or failure through the base coroutine's completion calls.
 * The URL is either fixed at construction or read from a ContentProvider when MainCoroutine
 * starts. Each attempt builds a fresh GET request with headers and a file handler, and failed
 * attempts are retried after growing random delays, up to HttpUtility.maxRetry attempts in all; a
 * 404 ends the retries at once. On failure, and on StopExecution while a request is live, the file
 * at savePath is deleted so no partly written file is left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;

namespace Dorlenia.AmazonS3
{
    public class S3BinaryDownloader : BaseWebRequestCoroutine
    {
        /// <summary>
        /// Stays null under the provider constructor until MainCoroutine fills it from urlProvider.
        /// </summary>
        string url = null;
        ContentProvider<string> urlProvider = null;
        string savePath;
        bool encrypt = false;

        public S3BinaryDownloader(string presignedUrl, string savePath, bool encrypt = false)
        {
            this.url = presignedUrl;
            this.urlProvider = null;
            this.savePath = savePath;
            this.encrypt = encrypt;
        }

        /// <summary>
        /// No URL is read here; the provider is queried only when the coroutine runs, so it can
        /// hand out a URL produced by an earlier step.
        /// </summary>
        public S3BinaryDownloader(ContentProvider<string> presignedUrlProvider, string savePath, bool encrypt = false)
        {
            this.urlProvider = presignedUrlProvider;
            this.savePath = savePath;
            this.encrypt = encrypt;
        }

        /// <summary>
        /// Reports the live request's download fraction, from 0 to 1, and falls back to the base
        /// value when there is no request, such as after completion has disposed it.
        /// </summary>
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
                Debug.Log("presigned url = " + url);
            if (blocking)
                Debug.LogWarning("blocking mode not supported!");

            // A bare file name gives an empty directory and a root path gives null, so both skip
            // directory creation.
            string directory = System.IO.Path.GetDirectoryName(savePath);
            if ( (string.IsNullOrEmpty(directory) == false) && !Directory.Exists(directory) )
                Directory.CreateDirectory(directory);

            bool creationFailed = false;
            string creationFailedError = null;

            int tryCount = 0; 
            float curDelay = HttpUtility.retryMinDelay;
            while (tryCount++ < HttpUtility.maxRetry)
            {
                creationFailed = false;
                // A UnityWebRequest can be sent only once, so each attempt disposes the previous
                // request and builds a new one.
                if (webRequest != null)
                    webRequest.Dispose();
                webRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
                SetHTTPHeaders();

                // Opening the handler touches the file at savePath; if that throws, this attempt
                // is marked failed without sending anything, and the loop waits and tries again.
                try
                {
                    if (encrypt)
                        webRequest.downloadHandler = new EncryptDownloadHandler(savePath, true, 4096, FileShare.ReadWrite);
                    else
                        webRequest.downloadHandler = new DownloadHandlerFile(savePath);
                }
                catch (Exception e)
                {
                    creationFailed = true;
                    creationFailedError = e.Message;
                    Debug.LogException(e);
                }
                
                if ( creationFailed == false )
                {
                    yield return webRequest.SendWebRequest();
                    // A 404 means the object is not there, so retrying would not help; the loop
                    // ends and the 404 is reported below as a failure with that code.
                    if (webRequest.result == UnityWebRequest.Result.Success || webRequest.responseCode == 404)
                        break;
                }
                
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + webRequest.responseCode.ToString() + " " + ( string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error ) + " " + url + "\n" + GetHierarchy());
            }
            
            // Only the last attempt counts, because creationFailed is reset at the start of each
            // one; the failure code is -1 here since no response exists.
            if ( creationFailed )
            {
                Debug.LogError(creationFailedError + " " + url);
                CallCompletedWithFailure(-1, creationFailedError + " " + url);
            }
            else if (webRequest.result != UnityWebRequest.Result.Success)
            {
                // delete unfinished file if it exists
                try
                {
                    if (File.Exists(savePath))
                        File.Delete(savePath);
                }
                catch (Exception)
                {
                }

                Debug.LogError(webRequest.responseCode.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
                CallCompletedWithFailure((int)webRequest.responseCode, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + url);
                webRequest.Dispose();
                webRequest = null;
            }
            else
            {
                if (verbose)
                    Debug.Log("File successfully downloaded and saved to " + savePath);
                // The request is released before success is signalled, so GetProgress falls back
                // to the base value from then on.
                webRequest.Dispose();
                webRequest = null;
                CallCompletedWithSuccess();
            }
        }

        protected override void StopExecution()
        {
            base.StopExecution();

            // The file is removed only when a request was still live, that is, when stopping
            // during a transfer.
            if (webRequest != null)
            {
                webRequest.Dispose();
                webRequest = null;

                try
                {
                    if (File.Exists(savePath))
                        File.Delete(savePath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
