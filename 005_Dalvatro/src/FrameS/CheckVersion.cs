/*
 * Runs as a coroutine task that asks a server for the available application version and stores the
 * parsed reply in Installer.availableVersionData. It fails at once in offline mode. Otherwise it
 * posts to the configured check URL with a product field chosen from the app type, runs the text
 * download as a child task (blocking or yielding), then reports success or failure. While the
 * download exists, progress and stopping are passed on to it.
 */
using System.Collections;
using Dorlenia;
using UnityEngine;
using LitJson;
using Dorlenia.HTTP;

namespace FrameS
{
    
    public class CheckVersion: BaseCoroutine
    {
        /// <summary>
        /// Failure code reported when the check is attempted in offline mode.
        /// </summary>
        public const int CALLED_OFFLINE = -100;

        private TextFileDownloadRequest downloader;

        /// <summary>
        /// Reports the download's progress while a request exists, and falls back to the base
        /// progress before and after it.
        /// </summary>
        protected override float GetProgress() 
        {
            if (downloader != null)
                return downloader.progress;

            return base.GetProgress();
        }

        public override System.Collections.IEnumerator MainCoroutine()
        {
            if (LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                this.CallCompletedWithFailure(CALLED_OFFLINE, "version can't be checked while offline");
                yield break;
            }

            string url = GenericSettings<Configuration>.instance.checkVersionUrl;

            PostHTTPRequest request = new PostHTTPRequest(url);
            // For an unsupported app type the error is logged but the request is still sent,
            // without a product field.
            if (GenericSettings<Configuration>.instance.appType == AppTypeEnum.dalvatro)
                request.addField("product", "dalvatro");
            else if (GenericSettings<Configuration>.instance.appType == AppTypeEnum.standalone3df)
                request.addField("product", "3dframe");
            else
                Debug.LogError("Unsupported app type "+ GenericSettings<Configuration>.instance.appType);
            
            if(verbose)
                Debug.Log("CheckVersion url = " + url);

            downloader = new TextFileDownloadRequest(request);
            downloader.verbose = verbose;

            // In blocking mode the child runs to completion before execution continues; otherwise
            // the coroutine yields until it is done.
            if(blocking)
                downloader.RunAsChildBlocking(this);
            else
                yield return downloader.RunAsChild(this);

            if (verbose)
                Debug.Log("json= " + downloader.GetContent());

            // A JSON parse error is reported as a failure instead of escaping the coroutine, and
            // success is reported only after the data is stored.
            if (downloader.success)
            {
                try
                {
                    Installer.availableVersionData = JsonMapper.ToObject<Installer.AvailableVersionData>(downloader.GetContent());
                    CallCompletedWithSuccess();
                }
                catch (System.Exception ex)
                {
                    this.CallCompletedWithFailure(ex);
                }
            }
            else
            {
                this.CallCompletedWithFailure(downloader);
            }

            // Clearing the reference returns GetProgress to the base value and stops StopExecution
            // from touching a finished download.
            downloader = null;
        }

        /// <summary>
        /// Stops the coroutine first, then any download still in flight.
        /// </summary>
        protected override void StopExecution()
        {
            base.StopExecution();
            if (downloader != null)
                downloader.Stop();
        }
    }
}
