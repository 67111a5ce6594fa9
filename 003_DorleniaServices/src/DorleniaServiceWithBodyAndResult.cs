/*
 * Runs one configured web service call as an EndPoint. The constructors store the service asset,
 * the query parameters and an optional body. Send builds a DorleniaHTTPRequest from them and
 * queues it on ServicesManager. RequestCallback runs when the request ends and turns the transport
 * result and the JSON status into isSuccess, error and obj before raising OnComplete.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services
{
    public class DorleniaServiceWithBodyAndResult<TResult, TBody> : EndPoint
    {
        //  -- Fields --
        private ScriptableDorleniaService _service;
        private DorleniaHTTPRequest _request;
        private Parameter[] _parameters;
        /// <summary>
        /// Set only by the body constructor. The other constructor leaves it false, so no body is
        /// attached.
        /// </summary>
        private bool _useBody;
        private TBody _body;

        public TResult obj;

        //  -- Constructors --

        public DorleniaServiceWithBodyAndResult(ScriptableDorleniaServiceWithBody service, TBody body, Parameter[] parameters = null)
        {
            _service = service;
            _parameters = parameters;
            _useBody = true;
            _body = body;
        }

        protected DorleniaServiceWithBodyAndResult(ScriptableDorleniaService service, Parameter[] parameters = null)
        {
            _service = service;
            _parameters = parameters;
        }

        //  -- Methods -- 

        public override void Send()
        {
            // A new request is built on each Send. The session token is read only when
            // isAuthNeeded is set; otherwise authentication is an empty string.
            _request = new DorleniaHTTPRequest(_service.methodType, _service.package, _service.action, _parameters)
            {
                authentication = _service.isAuthNeeded ? ServicesManager.Instance.dorleniaSettings.Session.token : "",
                downloadHandler = new HTTPDownloadHandlerBuffer()
            };
            if (_useBody)
            {
                // The cast holds because _useBody is true only when the body constructor received
                // a ScriptableDorleniaServiceWithBody.
                _request.body =
                    new HTTPUploadHandler<TBody>(((ScriptableDorleniaServiceWithBody) _service).bodyContentType, _body);
            }

            _request.EndCallback += RequestCallback;
            ServicesManager.Instance.EnqueueRequest(_request);
        }

        protected void RequestCallback()
        {
            if (_request.isSuccess)
            {
                var resp = _request.GetResponse<TResult>();
                // A transport success whose status is anything other than "ok" still fails and
                // takes the server's message as the error. In that case obj keeps its previous
                // value.
                if (resp.status == "ok")
                {
                    isSuccess = true;
                    obj = resp.result;
                }
                else
                {
                    isSuccess = false;
                    error = resp.message;
                }
            }
            else
            {
                isSuccess = false;
                error = _request.error;
            }

            OnComplete?.Invoke();
        }
    }
}
