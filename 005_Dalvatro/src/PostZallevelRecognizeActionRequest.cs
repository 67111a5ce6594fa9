/*
 * Coroutine that posts the request's form to its address with UnityWebRequest. It retries after
 * growing random delays until a successful result, a 401, 403 or 406 response, or the retry limit.
 * Only a successful result with status 200 counts as success; anything else reports failure with
 * the status code and error text. EndExecution copies the response body into text when a request
 * object still exists, and GetContent returns it. StopExecution disposes any request in flight.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class PostZallevelRecognizeActionRequest : Dorlenia.BaseCoroutine
{
    public int status_code;
    protected Dorlenia.HTTP.PostHTTPRequest request;
    protected UnityWebRequest webRequest;

    public string text = "";

    public PostZallevelRecognizeActionRequest(Dorlenia.HTTP.PostHTTPRequest request)
    {
        this.request = request;
    }

    public string GetContent()
    {
        return text;
    }

    public void FreeContent()
    {
        text = "";
    }

    public override void FreeMemory()
    {
        base.FreeMemory();
        FreeContent();
    }

    /// <summary>
    /// Download progress is reported while a request exists; otherwise the base value is used.
    /// </summary>
    protected override float GetProgress()
    {
        if (webRequest != null)
        {
            return webRequest.downloadProgress;
        }

        return base.GetProgress();
    }

    protected override void EndExecution()
    {
        base.EndExecution();

        if (webRequest != null)
        {
            text = webRequest.downloadHandler.text;
        }
    }

    public override IEnumerator MainCoroutine()
    {
        if (verbose)
        {
            Debug.Log("BaseDownloadRequest address = " + request.GetAddress());
        }

        // Blocking mode only logs a warning, and the request still runs as a coroutine.
        if (blocking)
        {
            Debug.LogWarning("blocking mode not supported!");
        }

        int tryCount = 0;
        float curDelay = Dorlenia.HTTP.HttpUtility.retryMinDelay;

        // The post-increment allows exactly maxRetry attempts; with maxRetry 3, the log shows
        // attempts 1, 2 and 3.
        while (tryCount++ < Dorlenia.HTTP.HttpUtility.maxRetry)
        {
            // Each attempt needs a new UnityWebRequest, because one cannot be sent twice; the
            // previous one is disposed first.
            webRequest?.Dispose();
            webRequest = UnityWebRequest.Post(request.GetAddress(), request.wwwForm);
            yield return webRequest.SendWebRequest();
            status_code = (int)webRequest.responseCode;

            // Stop retrying on success or on errors a retry cannot solve
            if (webRequest.result == UnityWebRequest.Result.Success || status_code == 401 || status_code == 403 || status_code == 406)
            {
                break;
            }

            // The realtime wait ignores time scale. It also runs after the last failed attempt,
            // before the loop ends.
            yield return new WaitForSecondsRealtime(Dorlenia.HTTP.HttpUtility.GetRandomIncreasingDelay(ref curDelay));

            Debug.LogWarning("failed ->RETRY<- " + tryCount + " : " + status_code + " " + GetErrorText() + " " + request.GetAddress() + "\n" + GetHierarchy());
        }

        // A successful transfer with a code other than 200, such as 204, is still reported as a
        // failure.
        if (webRequest.result == UnityWebRequest.Result.Success && status_code == 200)
        {
            CallCompletedWithSuccess();
        }
        else
        {
            CallCompletedWithFailure(status_code, GetErrorText() + " " + request.GetAddress());
        }

        webRequest?.Dispose();
        webRequest = null;
    }

    /// <summary>
    /// Falls back to a fixed text when the request reports no error string.
    /// </summary>
    private string GetErrorText()
    {
        return string.IsNullOrEmpty(webRequest.error) ? "unrecognized error" : webRequest.error;
    }

    protected override void StopExecution()
    {
        base.StopExecution();

        // Disposing and nulling here also makes GetProgress fall back to the base value.
        if (webRequest != null)
        {
            webRequest.Dispose();
            webRequest = null;
        }
    }
}
