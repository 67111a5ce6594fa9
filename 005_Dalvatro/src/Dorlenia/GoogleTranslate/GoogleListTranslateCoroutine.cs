/*
 * Translates any number of strings by cutting the sequence into blocks of at most 128 and running
 * one nested short-list coroutine per block as a child. Each child sends its block as a JSON body
 * to the V2 endpoint, retries transient failures with growing delays, and on success HTML-decodes
 * the returned texts. The parent appends each child's result to one shared list from that child's
 * success event. It then exposes the list as its own content through an immediate child provider
 * that is added after all the blocks. The input is only enumerated when DelayedInit runs, not in
 * the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia.HTTP;
using static Dorlenia.GoogleTranslate.GoogleTranslate;

namespace Dorlenia.GoogleTranslate
{
    /// <summary>
    /// This is a utility for translating a list of multiple strings automatically.
    /// <br/> This is done by dividing the texts in chunks of 128 texts, and trying to translat each one of those with the new V2 Api.
    /// <br/>as mensioned by https://cloud.google.com/translate/quotas the maximum number of texts per sent text is 128.
    /// <br/>as mensioned by https://cloud.google.com/translate/quotas the maximum size of text per sent text is 30k characters. 
    /// <br/> please note that google api call for translation is changing constantly and so this class may need changes in the future.
    /// </summary>
    public class GoogleListTranslateCoroutine : SerialCoroutineProvider<List<string>>
    {
        readonly string sourceLanguage;
        readonly string targetLanguege;
        /// <summary>
        /// Stored unenumerated, so a lazy query is evaluated against its source as it stands when
        /// DelayedInit runs.
        /// </summary>
        readonly IEnumerable<string> textsToTranslate;
        /// <summary>
        /// Created fresh in DelayedInit and filled by the block success handlers; null until
        /// DelayedInit has run.
        /// </summary>
        List<string> translatedTexts = null;
        public GoogleListTranslateCoroutine(string sourceLanguage, string targetLanguage, IEnumerable<string> textsToTranslate)
        {
            this.sourceLanguage = sourceLanguage;
            this.targetLanguege = targetLanguage;
            this.textsToTranslate = textsToTranslate;
        }
        protected override void DelayedInit()
        {
            translatedTexts = new List<string>();
            // Pairs each text with index / 128 as its group, so 300 texts give groups 0, 1 and 2
            // holding 128, 128 and 44 texts. GroupBy keeps first-occurrence order, so blocks
            // follow the input order. An empty input yields no blocks and leaves the result an
            // empty list.
            var translatedBlocks = textsToTranslate.Select((x, i) => new
            {
                group = i / 128,
                content = x
            })
            .GroupBy(x => x.group)
            .Select(g => g.Select(x => x.content).ToList())
            .ToList();
            if (verbose)
                Debug.Log($"splitted in {translatedBlocks.Count} blocks");
            foreach (var block in translatedBlocks)
            {
                var blockTranslator = new GoogleShortListTranslateCoroutine(sourceLanguage, targetLanguege, block);
                // The lambda captures this iteration's blockTranslator, because a foreach variable
                // is fresh on each pass in C#, so each handler reads its own block's result.
                blockTranslator.successEvent += () => BlockTranslator_SuccessEvent(blockTranslator);
                AddChildCoroutine(blockTranslator);
            }
            // Added after every block child; the delegate reads translatedTexts only when asked,
            // so it returns whatever the success handlers have appended by then.
            AddImmediateChildProvider(new DelegateContentProvider<List<string>>(() => translatedTexts));
        }
        private void BlockTranslator_SuccessEvent(ContentProvider<List<string>> translatedBlock)
        {
            // Appends in the order the success events fire; a block whose success event does not
            // fire adds nothing, so the combined list can then be shorter than the input.
            translatedTexts.AddRange(translatedBlock.GetContent());
        }
        /// <summary>
        /// Translates one block of up to 128 texts with a single V2 request.
        /// </summary>
        private class GoogleShortListTranslateCoroutine : BaseCoroutine, CoroutineProvider<List<string>>
        {
            readonly string sourceLanguage;
            readonly string targetLanguege;
            readonly List<string> textsToTranslate;

            protected UnityWebRequest webRequest;
            List<string> translatedTexts = null;

            public GoogleShortListTranslateCoroutine(string sourceLanguage, string targetLanguege, List<string> textsToTranslate)
            {
                this.sourceLanguage = sourceLanguage;
                this.targetLanguege = targetLanguege;
                this.textsToTranslate = textsToTranslate;
            }

            public void FreeContent()
            {
                translatedTexts = null;
            }

            public List<string> GetContent()
            {
                return translatedTexts;
            }

            protected override float GetProgress()
            {
                // Reports the live request's download progress while one exists; before the first
                // send and after disposal it falls back to the base progress.
                return webRequest?.downloadProgress ?? base.GetProgress();
            }

            public override IEnumerator MainCoroutine()
            {
                // The API key travels as the query field named by V2_API_KEY_GET_PARAM and is read
                // from PlayerPrefs on each run; the texts themselves go in the JSON body.
                PostHTTPRequest request = new PostHTTPRequest(GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
                request.addGetField(GoogleTranslate.V2_API_KEY_GET_PARAM, GoogleKey);
                if (verbose)
                {
                    Debug.Log("GoogleTranslateV2Coroutine address = " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
                }
                if (blocking)
                {
                    Debug.LogWarning("blocking mode not supported!");
                }

                int status_code = 0;
                byte[] bytes;
                // A serialization error ends the coroutine as a failure before any request is
                // sent.
                try
                {
                    var obj = new GoogleTranslate.V2MultiTranslationRequest()
                    {
                        source = sourceLanguage,
                        target = targetLanguege,
                        q = textsToTranslate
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

                // A UnityWebRequest can be sent only once, so each pass disposes the previous
                // attempt and builds a new one from the same body bytes. The loop ends on success,
                // on a status that WebStatusCode_DontRetry rejects such as 404, or after maxRetry
                // attempts. 502, 503 and code 0 from a connection error are retried after a
                // randomized, growing wait.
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
                    Debug.LogWarning("failed ->RETRY<- " + tryCount.ToString() + " : " + status_code.ToString() + " " + (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL + "\n" + GetHierarchy());
                }

                // Only the last attempt decides the outcome; a 4xx or 5xx that was not retried
                // arrives here as a failure carrying its status code.
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    CallCompletedWithFailure(status_code, (string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error) + " " + GoogleTranslate.V2_POST_TRANSLATE_REQUEST_URL);
                }
                else
                {
                    string result = webRequest.downloadHandler.text;
                    try
                    {
                        // A body that does not parse makes this throw, and the coroutine then
                        // reports failure instead of success.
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
                // Each translation is HTML-decoded, so for example &quot; becomes a double quote;
                // the list has as many entries as the response carries, in the response's order.
                translatedTexts = response.data.translations.Select(x => WebUtility.HtmlDecode(x.translatedText)).ToList();
            }
        }

    }


}
