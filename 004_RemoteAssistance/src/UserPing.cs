/*
 * Repeats an authenticated PUT of the session user to the login service's postUserActivity
 * endpoint every five seconds while pinging is active. The loop runs as a coroutine on the
 * MonoBehaviour passed to StartPing, so it ends if that object is disabled or destroyed. StartPing
 * stops a still-running earlier loop before starting a new one, and StopPing stops the loop and
 * calls the base Cancel.
 */
using UnityEngine;
using Dorlenia.Services;

namespace RemoteAssistance
{
    public class UserPing : Dorlenia.Services.EndPoint
    {
        private MonoBehaviour coroutineStarter;
        private Coroutine pingCoroutine;

        public void StartPing(MonoBehaviour starter)
        {
            if (pingCoroutine != null && coroutineStarter)
            {
                coroutineStarter.StopCoroutine(pingCoroutine);
            }
            coroutineStarter = starter;
            
            // A null or destroyed starter leaves no loop running, though the previous one has
            // already been stopped.
            if (coroutineStarter)
            {
                pingCoroutine = coroutineStarter.StartCoroutine(ContinuePing());
            }
        }
        
        public void StopPing()
        {
            if (pingCoroutine != null && coroutineStarter)
            {
                coroutineStarter.StopCoroutine(pingCoroutine);
            }
            Cancel();
        }

        private System.Collections.IEnumerator ContinuePing()
        {
            while (true)
            {
                // The first ping goes out as soon as the coroutine starts, then one every five
                // seconds.
                Send();
                yield return new WaitForSeconds(5);
            }
        }

        public override void Send()
        {
            var request = new Dorlenia.Services.DorleniaHTTPRequest(MethodType.PUT, "login", "postUserActivity");
            // Token and user are read from the current session on every ping, so a change of
            // session is picked up at the next send.
            request.authentication = ServicesManager.Instance.dorleniaSettings.Session.token;
            request.body = new HTTPUploadHandler<Dorlenia.Services.User>(BodyContentType.JSON, ServicesManager.Instance.dorleniaSettings.Session.user);

            ServicesManager.Instance.EnqueueRequest(request, RequestPriorityType.HIGH);
        }
    }
}
