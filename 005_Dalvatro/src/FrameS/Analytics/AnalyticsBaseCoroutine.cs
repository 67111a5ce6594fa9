/*
 * Sends an analytics POST request and turns the JSON reply into a success or failure result. The
 * constructor builds the request for the configured analytics server and adds key, session and
 * timestamp fields. MainCoroutine then adds the logged user's token and runs a JSON download. It
 * parses the reply as a BaseResponse and calls ProcessResponse only when the reply reports
 * success. Subclasses add fields by overriding PopulateRequestAsync and read the reply in
 * ProcessResponse.
 */
using System;
using System.Collections;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS.Analytics
{

    public abstract class AnalyticsBaseCoroutine : BaseCoroutine
    {
        protected PostHTTPRequest request = null;
        JsonDownloadRequest<string> downloader;

        public AnalyticsBaseCoroutine(string apiName, BaseStoredAnalytics storedAnalytics)
        {
            // Must run first: the addField calls below write into the request object it creates.
            PrepareRequest(apiName);

            request.addField("key", storedAnalytics.userKey);
            request.addField("session_id", storedAnalytics.session_id);
            request.addField("timestamp", storedAnalytics.timestamp.ToString());
        }

        protected override float GetProgress()
        {
            // Before MainCoroutine creates the downloader, and after it is cleared at the end,
            // progress comes from the base class.
            if(downloader != null)
            {
                return downloader.progress;
            }
            else
            {
                return base.GetProgress();
            }
        }

        void PrepareRequest(string apiName)
        {
            var remoteurl = IOUtility.UrlCombine(GenericSettings<Configuration>.instance.analyticsServerURL, apiName);
            request = new PostHTTPRequest(remoteurl);
        }

        protected virtual void PopulateRequestAsync()
        {
            // The token is read when the coroutine runs, not at construction. An override that
            // skips base sends no token field.
            User user = LazyCreateSingleton<UserManager>.instance.loggedUser;
            request.addField("token", user.sessionToken);
        }

        protected virtual void ProcessResponse(string jsonString)
        {
        }

        public override IEnumerator MainCoroutine()
        {
            PopulateRequestAsync();

            downloader = new JsonDownloadRequest<string>(request);
            downloader.verbose = verbose;
            // In blocking mode the download finishes inside this call. Otherwise the coroutine
            // yields until the child ends.
            if (blocking)
            {
                downloader.RunAsChildBlocking(this);
            }
            else
            {
                yield return downloader.RunAsChild(this);
            }

            if (downloader.success)
            {
                try
                {
                    var json = downloader.jsonString;
                    // Only success and error are read here; the full string goes to
                    // ProcessResponse so subclasses can parse their own fields.
                    var obj = JsonUtility.FromJson<BaseResponse>(json);

                    if (obj.success)
                    {
                        ProcessResponse(json);
                        CallCompletedWithSuccess();
                    }
                    else if (!string.IsNullOrWhiteSpace(obj.error))
                    {
                        // A server-side failure is reported with code -1 and the server's error
                        // text, or the generic "Error" when that text is blank.
                        CallCompletedWithFailure(-1, obj.error);
                    }
                    else
                    {
                        CallCompletedWithFailure(-1, "Error");
                    }
                }
                catch (Exception e)
                {
                    // Bad JSON, or an exception from ProcessResponse or the success callback, is
                    // reported as a failure instead of escaping the coroutine.
                    CallCompletedWithFailure(e, null);
                }
            }
            else
            {
                CallCompletedWithFailure(downloader, null);
            }

            // Request and downloader are released once the result has been reported.
            request = null;
            downloader = null;
        }
    }
}
