/*
 * Logs a user in with a JSON POST and checks that the returned role holds the configured login
 * grant. It then starts the session and loads both resource indexes before it raises OnComplete. A
 * failure raises OnComplete at once with error set.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Dorlenia.Services {
    public class Login : EndPoint {
        User _user;
        DorleniaHTTPRequest _request;

        public UserSession Session { get; private set; }

        public Login(string user, string password) {
            this._user = new User(user, password);
        }

        public Login(User user) {
            this._user = user;
        }

        public override void Send() {
            _request = new DorleniaHTTPRequest(MethodType.POST, "login", "login");

            _request.downloadHandler = new HTTPDownloadHandlerBuffer();
            _request.body = new HTTPUploadHandler<User>(BodyContentType.JSON, _user);

            _request.EndCallback += RequestCallback;
            ServicesManager.Instance.EnqueueRequest(_request, RequestPriorityType.MEDIUM);
        }

        protected void RequestCallback() {
            if (_request.isSuccess) {
                var message = _request.GetResponse<UserSession>();
                if (message.status == "ok") {
                    var session = message.result;
                    // check whether user has right grants
                    bool hasGrant = ServicesManager.Instance.dorleniaSettings.loginGrant == "";
                    // An empty configured grant lets any role in; otherwise one of the role's
                    // grants must match, e.g. grant "editor" with role grants ["viewer", "editor"]
                    // passes.
                    foreach(var g in session.role.grants) {
                        if (g == ServicesManager.Instance.dorleniaSettings.loginGrant) {
                            hasGrant = true;
                        }
                    }
                    if (hasGrant) {
                        isSuccess = true;
                        // save session data
                        session.token = "Bearer " + session.token;
                        // The returned user is replaced with the one used to log in, which
                        // PostUserActivity later sends as its body.
                        session.user = _user;
                        Session = session;
                        // The session must be started before GetRemoteResourcesIndex, which reads
                        // Session for its parameters and token.
                        ServicesManager.Instance.dorleniaSettings.StartNewSession(Session);
                        // download resources info 
                        bool isComplete = false;
                        // isComplete counts the two index callbacks: whichever finishes second
                        // raises OnComplete, so it fires once, after both, even when a callback
                        // runs synchronously.
                        ServicesManager.Instance.dorleniaSettings.GetRemoteResourcesIndex(delegate {
                            if (isComplete)
                                OnComplete?.Invoke();
                            isComplete = true;
                        });
                        ServicesManager.Instance.dorleniaSettings.GetLocalResourcesIndex(delegate {
                            if (isComplete)
                                OnComplete?.Invoke();
                            isComplete = true;
                        });
                    }
                    else {
                        isSuccess = false;
                        error = "Access denied";
                    }
                }
                else {
                    isSuccess = false;
                    error = message.message;
                    Debug.Log(error + " -> please add to ServiceError class");
                }                
            }
            else {
                isSuccess = false;
                error = _request.error;
                Debug.Log(error + " -> please add to ServiceError class");
            }
            // On success, raising OnComplete is left to the index callbacks above.
            if(isSuccess == false) {
                OnComplete?.Invoke();
            }            
        }
    }
}
