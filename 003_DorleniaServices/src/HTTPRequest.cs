/*
 * Describes one HTTP call: its URL, verb, authorization value, optional body and response handler.
 * It also holds callbacks that fire when the call leaves the queue and when it is sent.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Dorlenia.Services
{
    public class HttpRequest : Request
    {
        public Action OnRequestSentCallback;
        public Action OnRequestDequeuedCallback;
        public string url;
        public MethodType httpMethod;
        public string authentication;
        public HTTPUploadHandler body;
        public HTTPDownloadHandler downloadHandler;
        public HttpRequest(EndPoint endPoint, MethodType httpMethod, string url) : this(httpMethod, url)
        {
            // Linking the two tokens means that EndPoint.Cancel on the given endpoint also cancels
            // this request.
            var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, endPoint._tokenSource.Token);
            token = linkedTokenSource.Token;
        }

        [Obsolete]
        public HttpRequest(MethodType httpMethod, string url)
        {
            this.url = url;
            this.httpMethod = httpMethod;
        }
    }
}
