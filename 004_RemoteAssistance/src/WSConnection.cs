/*
 * Wraps a websocket-sharp client so that server messages are handled on the context that called
 * Connect, normally the Unity main thread. Socket callbacks run on the library's threads. They
 * only queue text or post work to the SynchronizationContext captured in Connect. A loop started
 * after the socket opens drains the queue and passes each message to the subclass's
 * HandleReceivedData. Replies with an error status are not queued; their result string is resent
 * through HandleError, with a retry budget for each message that expires after a quiet period.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using WebSocketSharp;

namespace RemoteAssistance
{

    public abstract class WSConnection
    {
        public bool IsConnected => connectionOpen;

        /// <summary>
        /// Static, so all connections share it; posts from the open and close callbacks go to
        /// whichever context was current in the latest Connect call.
        /// </summary>
        private static System.Threading.SynchronizationContext mainThreadContext;

        WebSocket ws;
        bool connectionOpen = false;

        public event Action OnOpen;
        public event Action OnDisconnect;


        public void Connect(string uri)
        {
            // A second Connect while a socket exists does nothing, even with a different uri;
            // WSOnClose clears ws, so a new connection can be made after a close.
            if (ws != null)
            {
                return;
            }

            ws = new WebSocket(uri);
            if (uri.StartsWith("wss://"))
            {
                ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
            }

            mainThreadContext = System.Threading.SynchronizationContext.Current;

            ws.OnOpen += WSOnOpen;
            ws.OnError += WSOnError;
            ws.OnClose += WSOnClose;
            ws.OnMessage += OnMessageBaseReceived;
            ws.ConnectAsync();
        }

        protected virtual void WSOnOpen(object sender, EventArgs e)
        {
            connectionOpen = true;

            // Subscribers are cleared after one invocation, so code that wants the next open must
            // subscribe again; OnDisconnect below works the same way.
            mainThreadContext.Post(_ =>
            {
                CheckIncomingMessages();
                OnOpen?.Invoke();
                OnOpen = null;
            }, null);
        }

        protected virtual void WSOnError(object sender, ErrorEventArgs e)
        {
            Debug.LogException(e.Exception);
        }

        protected virtual void WSOnClose(object sender, CloseEventArgs e)
        {
            connectionOpen = false;
            ws = null;

            mainThreadContext.Post(_ =>
            {
                OnDisconnect?.Invoke();
                OnDisconnect = null;
            }, null);
        }

        void OnMessageBaseReceived(object sender, MessageEventArgs e)
        {
            WSResponse<WSData> response = JsonUtility.FromJson<WSResponse<WSData>>(e.Data);
            try
            {
                // Error and exception replies resend their result text, "ok" or empty statuses are
                // queued, and any other status is dropped.
                if (response.status == "error" || response.status == "exception")
                {
                    if (response.result != null)
                        HandleError(response.result);

                    return;
                }
                else if (response.status == "ok" || string.IsNullOrEmpty(response.status))
                {
                    lock (incomingMessages)
                        incomingMessages.Enqueue(e.Data);
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void Disconnect()
        {
            ws?.Close();
        }

        Queue<string> incomingMessages = new();
        Dictionary<string, ErrorData> errors = new();

        async void CheckIncomingMessages()
        {
            while (true)
            {
                if (incomingMessages.Count == 0)
                {
                    // With nothing queued, the loop yields and checks again, so it keeps running
                    // on the posting context without blocking it.
                    await Task.Yield();
                    continue;
                }

                while (incomingMessages.Count > 0)
                {
                    string dequeuedMsg;
                    lock (incomingMessages)
                        dequeuedMsg = incomingMessages.Dequeue();
                    HandleReceivedData(dequeuedMsg);
                }
            }
        }

        protected abstract void HandleReceivedData(string data);

        protected void SendAsync<T>(T message, Action<bool> OnComplete = null) where T : WSData
        {
            Debug.Log($"{message}");
            ws.SendAsync($"{message}", OnComplete);
        }

        /// <summary>
        /// Each distinct message gets MaxRetry (3) resends. For example, errors one to three resend
        /// it and restart the 30 s timer, the fourth removes the entry without sending, and a fifth
        /// starts a fresh entry with 3 retries. An entry also disappears 30 s after its last reset.
        /// </summary>
        public void HandleError(string message)
        {
            if (!errors.ContainsKey(message))
            {
                errors[message] = new ErrorData();
                errors[message].OnTimeExpired += () => errors.Remove(message);
            }

            if (errors[message].retryLeft > 0)
            {
                errors[message].retryLeft--;
                errors[message].ResetLifetime();
                ws.SendAsync(message, null);
            }
            else
            {
                errors.Remove(message);
            }

        }
        class ErrorData
        {
            public static int MaxRetry = 3;
            public int retryLeft;
            float lifetime;
            public event Action OnTimeExpired;
            /// <summary>
            /// Milliseconds: Lifetime adds 1000 after each one-second delay, so 30 ticks with no
            /// ResetLifetime end the entry.
            /// </summary>
            float maxErrorTime = 30000;
            public ErrorData()
            {
                retryLeft = MaxRetry;
                Lifetime();
            }

            public void ResetLifetime()
            {
                lifetime = 0;
            }
            async void Lifetime()
            {
                lifetime = 0;
                while (lifetime < maxErrorTime)
                {
                    await Task.Delay(1000);
                    lifetime += 1000;
                }
                OnTimeExpired?.Invoke();
            }
        }
    }
}
