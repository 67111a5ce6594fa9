/*
 * Translates one string through the V2 endpoint. The text is serialized to a JSON body and POSTed
 * with the stored key as a query field, and the first returned translation is HTML-decoded into
 * the content. Transient failures are retried with growing delays. Serialization, transport and
 * parse failures each end the coroutine through CallCompletedWithFailure. The translated text is
 * null until a successful run, and null again after FreeContent.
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
    public class GoogleTranslateV2Coroutine : BaseCoroutine, CoroutineProvider<string>
    {
        readonly string sourceLanguage;
        readonly string targetLanguege;
        readonly string textToTranslate;

        /// <summary>
        /// Holds the attempt in flight so GetProgress can read it; null before the first send and
        /// after completion.
        /// </summary>
        protected UnityWebRequest webRequest;

        string translatedText = null;
        public GoogleTranslateV2Coroutine(string sourceLanguage, string targetLanguege, string textToTranslate)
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
            // The key is read from PlayerPrefs when the coroutine runs, so a key stored after
            // construction still applies.
            PostHTTPRequest request = new PostHTTPRequest(GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
            request.addGetField(GoogleTranslate.V2_API_KEY_GET_PARAM, GoogleKey);
            if (verbose)
            {
                Debug.Log("GoogleTranslateV2Coroutine address = " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
            }
            if (blocking)
            {
                // Only warns; the request still runs asynchronously.
                Debug.LogWarning("blocking mode not supported!");
            }

            int status_code = 0;
            byte[] bytes;
            try
            {
                // The single-text shape sends q as a plain string rather than a list.
                var obj = new V2SingleTranslationRequest()
                {
                    source = sourceLanguage,
                    target = targetLanguege,
                    q = textToTranslate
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

            int tryCount = 0;
            float curDelay = HttpUtility.retryMinDelay;
            // Tries at most maxRetry times. With maxRetry 3, two 503 replies followed by a 200
            // take three passes with two waits between them, while a 400 ends the loop after the
            // first pass.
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
                // The wait comes before the warning, so the log line appears only once the delay
                // has passed.
                yield return new WaitForSecondsRealtime(HttpUtility.GetRandomIncreasingDelay(ref curDelay));
                Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + status_code.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL + "\n" + GetHierarchy());
            }

            // The outcome is taken from the last attempt only.
            if (webRequest.result != UnityWebRequest.Result.Success)
            {
                CallCompletedWithFailure(status_code, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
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
            var response = JsonUtility.FromJson<V2TranslationResponse>(result);
            // Only the first translation is used; an empty list throws here, and MainCoroutine
            // turns that into a failure.
            translatedText = WebUtility.HtmlDecode(response.data.translations[0].translatedText);
        }
    }
}
