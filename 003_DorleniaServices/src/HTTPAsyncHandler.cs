/*
 * Runs HttpRequest objects through UnityWebRequest. HandleRequest converts the request into a
 * UnityWebRequest and sends it while polling progress and cancellation. It then copies the outcome
 * back (the success flag, buffered response bytes and error text) and finally invokes EndCallback.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Dorlenia.Services
{
    public class HTTPAsyncHandler : IRequestHandler<HttpRequest>
    {
        public async Task HandleRequest(HttpRequest request)
        {
            var uwr = RequestToUWR(request);
            var success = await InternalSend(uwr, request);

            request.isSuccess = success;

            // Only buffer responses are copied back. For FILE responses, the body stays in the
            // file at DestinationPath.
            if (request.downloadHandler != null && request.downloadHandler.ResponseType == DownloadType.BUFFER)
            {
                request.downloadHandler.data = uwr.downloadHandler.data;
            }

            // error is written only on failure, so a successful request keeps whatever error value
            // it held before.
            if (!request.isSuccess)
                request.error = uwr.error;

            request.EndCallback?.Invoke();
        }

        private UnityWebRequest RequestToUWR(HttpRequest request)
        {
            // Maps MethodType to the verb string. A value outside these five throws
            // ArgumentException before sending, so EndCallback is not reached and the exception
            // goes to the awaiting caller.
            var uwr = new UnityWebRequest(request.url)
            {
                method =
                    request.httpMethod == MethodType.CREATE
                        ? "CREATE"
                        : request.httpMethod == MethodType.PUT
                            ? "PUT"
                            : request.httpMethod == MethodType.GET
                                ? "GET"
                                : request.httpMethod == MethodType.POST
                                    ? "POST"
                                    : request.httpMethod == MethodType.DELETE
                                        ? "DELETE"
                                        : throw new ArgumentException(),
            };
            // Only a null authentication value leaves out the Authorization header.
            if (request.authentication != null)
                uwr.SetRequestHeader("Authorization", request.authentication);

            if (request.body != null)
            {
                // Content-Type is set only for JSON and WWWFORM, but the raw bytes are uploaded in
                // every case.
                switch (request.body.ContentType)
                {
                    case BodyContentType.JSON:
                        uwr.SetRequestHeader("Content-Type", "application/json");
                        break;
                    case BodyContentType.WWWFORM:
                        uwr.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
                        break;
                }
                uwr.uploadHandler = new UploadHandlerRaw(request.body.Data);
            }

            if (request.downloadHandler != null)
            {
                if (request.downloadHandler.AcceptRanges)
                {
                    uwr.SetRequestHeader("Accept-Ranges","byte");
                    // Range values are written as they are. For example, Range {0, 1023} gives
                    // "bytes=0-1023".
                    uwr.SetRequestHeader("Range", $"bytes={request.downloadHandler.Range[0]}-{request.downloadHandler.Range[1]}");
                }
                uwr.downloadHandler =
                    request.downloadHandler.ResponseType == DownloadType.BUFFER
                        ? new DownloadHandlerBuffer()
                        : request.downloadHandler.ResponseType == DownloadType.FILE
                            ? new DownloadHandlerFile(request.downloadHandler.DestinationPath)
                            : throw new ArgumentException();
            }

            return uwr;
        }

        private async Task<bool> InternalSend(UnityWebRequest uwr, HttpRequest request)
        {
            // Fires just before sending. OnRequestDequeuedCallback in ServicesManager fires
            // earlier, when the work is taken from a queue.
            request.OnRequestSentCallback?.Invoke();
            var operation = uwr.SendWebRequest();
            while (!operation.isDone)
            {
                Interlocked.Exchange(ref request.progress, operation.progress);
                // Cancellation aborts the transfer and stops polling; the result check below then
                // decides the return value.
                if (request.token.IsCancellationRequested)
                {
                    uwr.Abort();
                    break;
                }
                // Yields between polls instead of blocking the calling thread.
                await Task.Yield();
            }

            return uwr.result == UnityWebRequest.Result.Success;
        }
    }
}
