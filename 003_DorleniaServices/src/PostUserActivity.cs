/*
 * Sends a user-activity PUT at high priority every five seconds, with the session token and user,
 * until the base class's cancellation token is cancelled.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorlenia.Services {
    public class PostUserActivity : EndPoint {
        DorleniaHTTPRequest _request;

        public async void StartPosting() {
            while (_tokenSource.Token.IsCancellationRequested == false) {
                Send();
                // ContinueWith absorbs the cancelled delay, so a cancel ends the loop through its
                // condition instead of throwing.
                await Task.Delay(5000, _tokenSource.Token).ContinueWith(tsk => {
                    // nothing to do
                });
            }
        }

        public override void Send() {
            _request = new DorleniaHTTPRequest(MethodType.PUT, "login", "postUserActivity") {
                authentication = ServicesManager.Instance.dorleniaSettings.Session.token,
                body = new HTTPUploadHandler<User>(BodyContentType.JSON, ServicesManager.Instance.dorleniaSettings.Session.user)
            };
            ServicesManager.Instance.EnqueueRequest(_request, RequestPriorityType.HIGH);
        }
    }
}
