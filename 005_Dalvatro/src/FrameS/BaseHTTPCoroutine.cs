/*
 * Runs one authenticated POST to a server endpoint as a coroutine and turns the JSON reply into
 * success or failure. MainCoroutine builds the request with the logged-in user's session token and
 * lets a subclass add fields through PrepareRequest. It then runs a TextFileDownloadRequest as a
 * child and reads the body through ProcessResponse or a plain BaseResponse parse. While that child
 * exists, Stop cancels it and GetProgress reports its progress; it is cleared once the reply has
 * been handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;

namespace FrameS
{

    /// <summary>
    /// Common reply shape: success picks the outcome, and error or message supplies the failure
    /// text.
    /// </summary>
    [Serializable]
    public class BaseResponse
    {
        public bool success;
        public string error;
        public string message;
    }


    public abstract class BaseHTTPCoroutine : BaseCoroutine
    {
        protected PostHTTPRequest request;
        private TextFileDownloadRequest downloader;

        //url al server FrameS
        private readonly string url;

        public BaseHTTPCoroutine(string url)
        {
            this.url = url;
        }

        protected virtual void PrepareRequest(){
            
        }

        /// <summary>
        /// Hook for subclasses that parse their own reply type; returning a non-null object skips
        /// the default BaseResponse parse, so that object's success, error and message fields
        /// decide the outcome.
        /// </summary>
        protected virtual BaseResponse ProcessResponse(string responseString){
            return null;
        }

        override public IEnumerator MainCoroutine() {
            // Any exception while building the request ends the coroutine with failure before
            // anything is sent, including the exception thrown when no user is logged in.
            try{
                request = new PostHTTPRequest(url);       
                UserManager userManager = LazyCreateSingleton<UserManager>.instance;   
                User user = userManager.loggedUser; 
                request.addField("token", user.sessionToken);
                PrepareRequest();
            }
            catch(Exception e){
                CallCompletedWithFailure(e);
                yield break;
            }

            downloader = new TextFileDownloadRequest(request);
            downloader.verbose = verbose;

            yield return downloader.RunAsChild(this);
           
            if (downloader.success)
            {
                try{
                    string responseString = downloader.GetContent();
                    if (verbose){
                        Debug.Log("response =\n" + responseString.Substring(0,Math.Min(responseString.Length, 256)));
                    }

                    BaseResponse baseResponse = ProcessResponse(responseString);
                    if(baseResponse == null){
                        baseResponse = JsonUtility.FromJson<BaseResponse>(responseString);
                    }

                    if (baseResponse.success)
                    {
                        CallCompletedWithSuccess();
                    }
                    else
                    {
                        // Failure text prefers error over message, then a generic "Error", always
                        // with code -1; for example {"success":false,"message":"expired"} fails
                        // with -1 and "expired".
                        if (!string.IsNullOrWhiteSpace(baseResponse.error))
                        {
                            CallCompletedWithFailure(-1,baseResponse.error);
                        }
                        else if (!string.IsNullOrWhiteSpace(baseResponse.message))
                        {
                            CallCompletedWithFailure(-1,baseResponse.message);
                        }
                        else
                        {
                            CallCompletedWithFailure(-1, "Error");
                        }
                    }
                }
                catch(Exception e){
                    CallCompletedWithFailure(e);
                }                
            }
            else{
                string responseString = downloader.GetContent();
                if (verbose){
                    Debug.Log("error response =\n" + responseString.Substring(0,Math.Min(responseString.Length, 256)));
                }
                // An HTTP failure with a blank body is reported from the downloader alone.
                // Otherwise the body is read as a BaseResponse for its error text, and unparsable
                // JSON falls back to the downloader alone.
                if(string.IsNullOrWhiteSpace(responseString)){
                    CallCompletedWithFailure(downloader);
                }else{
                    try{

                        BaseResponse baseResponse = JsonUtility.FromJson<BaseResponse>(responseString);
                        CallCompletedWithFailure(downloader,baseResponse.error);
                    }catch(Exception){
                        CallCompletedWithFailure(downloader);
                    }
                }
            }
            downloader = null;
        }

        public override void Stop(){
            if(downloader!=null && downloader.running){
                downloader.Stop();
            }
            base.Stop();
        }

        protected override float GetProgress()
        {
            if (downloader != null)
            {
                return downloader.progress;
            }
            return base.GetProgress();
        }

    }
}
