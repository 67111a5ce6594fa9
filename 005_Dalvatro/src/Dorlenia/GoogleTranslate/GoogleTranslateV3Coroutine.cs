/*
 * Translates one string through the V3 translateText endpoint. The address is built from the
 * configured prefix, the stored GoogleKey used as the project ID, and the ":translateText" suffix;
 * no key query field is added. The text is sent as a one-element contents list in a JSON body and
 * retried on transient failures as in the V2 coroutine. The first returned translation is
 * HTML-decoded into the content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;
using static Dorlenia.GoogleTranslate.GoogleTranslate;

namespace Dorlenia.GoogleTranslate
{
    /// <summary>
    /// This is a utility for translating a single string automatically to a target language.
    /// <br/> This is done by communicating with the Google Api server and using it as an agent for this purpose.
    /// <br/> please note that google api call for translation is changing constantly and so this class may need changes in the future.
    /// </summary>
    public class GoogleTranslateV3Coroutine : BaseCoroutine, CoroutineProvider<string>
    {
        readonly string sourceLanguage;
        readonly string targetLanguege;
        readonly string textToTranslate;

        protected UnityWebRequest webRequest;
        string translatedText = null;

        public GoogleTranslateV3Coroutine(string sourceLanguage, string targetLanguege, string textToTranslate)
        {
            this.sourceLanguage = sourceLanguage;
            this.targetLanguege = targetLanguege;
            this.textToTranslate = textToTranslate;
        }

        public void FreeContent()
        {
            translatedText = null;
        }

        public string GetContent()
        {
            return translatedText;
        }

        protected override float GetProgress()
        {
            // Falls back to the base progress whenever no request is alive.
            return webRequest?.downloadProgress ?? base.GetProgress();
        }

        public override IEnumerator MainCoroutine()
        {
            // GoogleKey is used as the project ID here, so "p1" gives the prefix followed by
            // "p1:translateText".
            string projectID = GoogleTranslate.GoogleKey;
            string url = GoogleTranslate.V3_POST_TRANSLATE_REQUEST_URL + projectID + GoogleTranslate.V3_POST_TRANSLATE_REQUEST_URL_SUFFIX;
            // Built once; every retry reuses this same address.
            PostHTTPRequest request = new PostHTTPRequest(url);
            if (verbose)
            {
                Debug.Log("GoogleTranslateV3Coroutine address = " + request.GetAddress());
            }
            if (blocking)
            {
                Debug.LogWarning("blocking mode not supported!");
            }

            int status_code = 0;
            byte[] bytes;
            try
            {
                // The field names follow V3 naming (sourceLanguageCode, contents) instead of the
                // V2 names source and q.
                var obj = new GoogleTranslate.V3TranslationRequest()
                {
                    sourceLanguageCode = sourceLanguage,
                    targetLanguageCode = targetLanguege,
                    contents = new List<string>() { textToTranslate }
                };
                var jsonString = JsonUtility.ToJson(obj);
                if (verbose)
                {
                    Debug.Log("request: " + jsonString);
                }
                bytes = Encoding.UTF8.GetBytes(jsonString);
            }
            catch (Exception ex)
            {
                CallCompletedWithFailure(ex);
                yield break;
            }

            // Same retry rule as the V2 coroutines: it stops on success or on a status
            // WebStatusCode_DontRetry rejects, and otherwise waits a growing random delay, up to
            // maxRetry attempts.
            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            while (tryCount++ < HttpUtility.maxRetry)
            {
                webRequest?.Dispose();
                webRequest = new UnityWebRequest(request.GetAddress(), "POST");
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();
                webRequest.SetRequestHeader("Content-Type", "application/json");
                yield return webRequest.SendWebRequest();
                status_code = (int)webRequest.responseCode;
                if (webRequest.result == UnityWebRequest.Result.Success || BaseDownloadRequest.WebStatusCode_DontRetry(webRequest.responseCode))
                    break;
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                // The messages quote the full request address, which includes the project ID.
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + status_code.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress() + "\n" + GetHierarchy());
            }

            // The outcome is taken from the last attempt only.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                CallCompletedWithFailure(status_code, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + request.GetAddress());
            }
            else
            {
                string result = webRequest.downloadHandler.text;
                try
                {
                    ParseResult(result);
                }
                catch (Exception ex)
                {
                    CallCompletedWithFailure(ex);
                    yield break;
                }
                CallCompletedWithSuccess();
            }
            webRequest?.Dispose();
            webRequest = null;
        }

        private void ParseResult(string result)
        {
            if (verbose)
            {
                Debug.Log("result\n" + result);
            }
            var response = JsonUtility.FromJson<V3TranslationResponse>(result);
            // Translations are read at the top level, with no data wrapper. Only the first entry
            // is used, and an empty list throws, which MainCoroutine reports as a failure.
            translatedText = WebUtility.HtmlDecode(response.translations[0].translatedText);
        }
    }

}
