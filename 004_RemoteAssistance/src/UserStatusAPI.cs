/*
 * Two endpoint calls to the remote assistance service, both built from the product ID, company
 * name and session data in ServicesManager's settings and authenticated with the session token.
 * GetAvailableRAUsers sends a GET with productID, company and user as parameters and, on an ok
 * response, keeps the returned UsersList in users. PostRAUser POSTs a JSON UserStatusPost with the
 * caller's client ID and status name. Each callback sets isSuccess, and Error on failure, before
 * raising its completion event: OnCompleteRequest for the list and OnComplete for the status post.
 */
using UnityEngine;
using Dorlenia.Services;

namespace RemoteAssistance
{
    /// <summary>
    /// Manage APIs related to status of the users for remote assistance
    /// </summary>
    public class GetAvailableRAUsers : Dorlenia.Services.EndPoint
    {
        public string Error { get; private set; }

        private DorleniaHTTPRequest _request;

        /// <summary>
        /// Raised after isSuccess, users and Error are set, so handlers can read them directly.
        /// </summary>
        public System.Action OnCompleteRequest;
        /// <summary>
        /// Stays null on an instance whose request failed, because it is only assigned on an ok
        /// response.
        /// </summary>
        public UsersList users;
       
        public override void Send()
        {
            var productID = ServicesManager.Instance.dorleniaSettings.productID;
            var companyName = ServicesManager.Instance.dorleniaSettings.companyName;
            var user = ServicesManager.Instance.dorleniaSettings.Session.user.user;

            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("productID", productID);
            parameters.Add("company", companyName);
            parameters.Add("user", user);

            _request = new Dorlenia.Services.DorleniaHTTPRequest(MethodType.GET, "ra", "getAvailableRAUsers", parameters);


            _request.downloadHandler = new HTTPDownloadHandlerBuffer();
            _request.authentication = ServicesManager.Instance.dorleniaSettings.Session.token;
            _request.EndCallback += RequestCallback;

            ServicesManager.Instance.EnqueueRequest(_request, RequestPriorityType.MEDIUM);
        }

        protected void RequestCallback()
        {
            if (_request.isSuccess)
            {
                var resp = _request.GetResponse<UsersList>();
                // Two failure levels are told apart here: a transport failure takes Error from the
                // request, while a delivered reply whose status is not "ok" takes the server's
                // message.
                if (resp.status == "ok")
                {
                    isSuccess = true;
                    users = resp.result;
                }
                else
                {
                    isSuccess = false;
                    Error = resp.message;
                }
            }
            else
            {
                isSuccess = false;
                Error = _request.error;
            }

            OnCompleteRequest?.Invoke();
        }
    }

    public class PostRAUser : Dorlenia.Services.EndPoint
    {
        public string Error { get; private set; }

        private DorleniaHTTPRequest _request;

        private string _clientID;
        private string _status;

        public PostRAUser(string clientID, EStatus status)
        {
            this._clientID = clientID;
            // The enum is sent by member name, so EStatus.available goes out as "available".
            this._status = status.ToString();
        }

        public override void Send()
        {
            var userstatepost = new UserStatusPost();

            userstatepost.productID = ServicesManager.Instance.dorleniaSettings.productID;
            userstatepost.user = ServicesManager.Instance.dorleniaSettings.Session.user.user;
            userstatepost.company = ServicesManager.Instance.dorleniaSettings.companyName;
            userstatepost.role = ServicesManager.Instance.dorleniaSettings.Session.role.role;
            userstatepost.status = _status;
            userstatepost.clientID = _clientID;
            _request = new Dorlenia.Services.DorleniaHTTPRequest(MethodType.POST, "ra", "postRAUser");

            _request.body = new HTTPUploadHandler<UserStatusPost>(BodyContentType.JSON, userstatepost);

            _request.downloadHandler = new HTTPDownloadHandlerBuffer();
            _request.authentication = ServicesManager.Instance.dorleniaSettings.Session.token;
            _request.EndCallback += RequestCallback;

            // Queued at HIGH priority, above the MEDIUM used when fetching the user list.
            ServicesManager.Instance.EnqueueRequest(_request, RequestPriorityType.HIGH);
        }

        protected void RequestCallback()
        {
            if (_request.isSuccess)
            {
                // The untyped response is enough here because only status and message are read.
                var resp = _request.GetResponse();
                if (resp.status == "ok")
                    isSuccess = true;
                else
                {
                    isSuccess = false;
                    Error = resp.message;
                }
            }
            else
            {
                isSuccess = false;
                Error = _request.error;
            }
            // Uses the base EndPoint's OnComplete event, unlike GetAvailableRAUsers, which raises
            // its own OnCompleteRequest.
            OnComplete?.Invoke();
        }
    }
}
