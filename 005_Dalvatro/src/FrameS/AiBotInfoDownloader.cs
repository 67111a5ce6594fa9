/*
 * Downloads one bot's description as JSON from the configured aiBotApiUrl plus "/api/bot/" plus
 * the bot id, wrapped in a Response envelope. It succeeds only when responseType is "OK", after
 * which GetContent returns the value until FreeContent clears it. While the request runs,
 * HttpUtility.maxRetry is lowered to 2 and then restored, and GetProgress reports the download's
 * own progress.
 */
using System;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{
    [Serializable]
    public class BotInfo
    {
        public string botId;
        public string name;
        public string gender;
        public string country;
        public string lang;
    }

    public class AiBotInfoDownloader : BaseCoroutine, CoroutineProvider<BotInfo>
    {
        [Serializable]
        class Response
        {
            public string responseType;
            public string messageCode;
            public string message;
            public BotInfo value;
        }

        private readonly string botId;
        private BotInfo botInfo;
        private JsonDownloadRequest<string> downloader;

        public AiBotInfoDownloader(string botId)
        {
            this.botId = botId;
        }

        public BotInfo GetContent()
        {
            return botInfo;
        }

        public void FreeContent()
        {
            botInfo = null;
        }

        protected override float GetProgress()
        {
            if(downloader != null)
            {
                return downloader.progress;
            }
            return base.GetProgress();
        }

        override public System.Collections.IEnumerator MainCoroutine()
        {
            GetHTTPRequest req = new GetHTTPRequest(GenericSettings<Configuration>.instance.config.aiBotApiUrl + "/api/bot/" + botId);
            // The previous retry limit is saved so it can be restored once the download has
            // finished, whether or not it succeeded.
            int savedMaxRetry = HttpUtility.maxRetry;
            HttpUtility.maxRetry = 2;
            downloader = new JsonDownloadRequest<string>(req);
            downloader.verbose = verbose;
            // In blocking mode the child download runs before this method continues; otherwise the
            // coroutine yields until it finishes.
            if (blocking)
            {
                downloader.RunAsChildBlocking(this);
            }
            else
            {
                yield return downloader.RunAsChild(this);
            }
            HttpUtility.maxRetry = savedMaxRetry;
            if (downloader.success)
            {
                try
                {
                    if (verbose)
                    {
                        Debug.Log("json = " + downloader.jsonString);
                    }
                    Response res = JsonUtility.FromJson<Response>(downloader.jsonString);
                    if (verbose)
                    {
                        Debug.Log("response responseType=" + res.responseType + " bot.name=" + res.value?.name);
                    }
                    if (res.responseType == "OK")
                    {
                        botInfo = res.value;
                        CallCompletedWithSuccess();
                    }
                    else if (!string.IsNullOrWhiteSpace(res.message))
                    {
                        CallCompletedWithFailure(-1, res.message);
                    }
                    else
                    {
                        CallCompletedWithFailure(-1, "Error");
                    }
                }
                catch (Exception e)
                {
                    CallCompletedWithFailure(e);
                }
            }
            else
            {
                CallCompletedWithFailure(downloader);
            }
            // Once the download is done, GetProgress falls back to the base progress.
            downloader = null;
        }
    }
}
