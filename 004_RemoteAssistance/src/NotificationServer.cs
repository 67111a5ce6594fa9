/*
 * Routes JSON messages from a WebSocket server to typed C# events, and builds and sends the
 * outgoing notification and WebRTC room messages. Incoming text arrives through
 * HandleReceivedData, which the base connection calls from its message loop. The envelope is
 * parsed once to read action and name, then parsed again into the payload type that the name
 * implies. Each outgoing method builds a WSData subclass and passes it to SendAsync, so the server
 * gets JSON whose action and name select its handler. SendFile works in two steps: the bytes go to
 * storage first, and the notification follows only after a successful upload.
 */
using System;
using UnityEngine;

namespace RemoteAssistance
{
    public class NotificationServer : WSConnection
    {
        public event Action<NotificationInfo> OnGetInfo;
        public event Action<WebRTCRoomInfo> OnGetCreatedRoomID;
        public event Action<WebRTCRoomInfo> OnGetJoinedRoomID;
        public event Action<NotificationStatus> OnGetUserStatus;
        public event Action<NotificationCall> OnReceiveCall;
        public event Action<NotificationCall> OnJoin;
        public event Action<NotificationCall> OnCancelCall;
        public event Action<NotificationChat> OnGetChat;
        public event Action<NotificationSendFile> OnGetSendFile;
        public event Action<NotificationSendFile> OnGetSendFileWithMarkers;
        public event Action<NotificationScreenshare> OnGetScreenshare;

        protected override void HandleReceivedData(string json)
        {
            Debug.Log(json);
            // Any action other than "notification", such as the "webrtc" action that
            // WebRTCRoomInfo carries, takes the WebRTC path, and the names "call" and "join" mean
            // different things on the two paths.
            string action = JsonUtility.FromJson<WSResponse<WSData>>(json).data.action;

            if (action == "notification")
            {
                HandleNotificationMessage(json);
            }
            else
            {
                HandleWebRTCMessage(json);
            }
        }

        void HandleNotificationMessage(string json)
        {
            string name = JsonUtility.FromJson<WSResponse<WSData>>(json).data.name;

            // A name with no case, or an event with no subscribers, drops the message silently.
            switch (name)
            {
                case "getinfo":
                    OnGetInfo?.Invoke(JsonUtility.FromJson<WSResponse<NotificationInfo>>(json).data);
                    break;

                case "call":
                    OnReceiveCall?.Invoke(JsonUtility.FromJson<WSResponse<NotificationCall>>(json).data);
                    break;

                case "join":
                    OnJoin?.Invoke(JsonUtility.FromJson<WSResponse<NotificationCall>>(json).data);
                    break;

                case "chat":
                    OnGetChat?.Invoke(JsonUtility.FromJson<WSResponse<NotificationChat>>(json).data);
                    break;

                case "userstatus":
                    OnGetUserStatus?.Invoke(JsonUtility.FromJson<WSResponse<NotificationStatus>>(json).data);
                    break;

                case "sendfile":
                    NotificationSendFile data = JsonUtility.FromJson<WSResponse<NotificationSendFile>>(json).data;
                    // Empty markers mean a plain file. SendFile with its default markers of ""
                    // makes the receiver raise OnGetSendFile, while any other string, even
                    // whitespace, raises OnGetSendFileWithMarkers.
                    if (data.markers == "")
                    {
                        OnGetSendFile?.Invoke(data);
                    }
                    else
                    {
                        OnGetSendFileWithMarkers?.Invoke(data);
                    }
                    break;

                case "screenshare":
                    OnGetScreenshare?.Invoke(JsonUtility.FromJson<WSResponse<NotificationScreenshare>>(json).data);
                    break;
                case "cancelcall":
                    OnCancelCall?.Invoke(JsonUtility.FromJson<WSResponse<NotificationCall>>(json).data);
                    break;
                default:
                    break;
            }
        }

        void HandleWebRTCMessage(string json)
        {
            string name = JsonUtility.FromJson<WSResponse<WSData>>(json).data.name;

            // Here "call" and "join" are the server's replies carrying the room created or joined,
            // answering CreateCallRoom and JoinCallRoom; "quit" and unknown names are ignored.
            switch (name)
            {
                case "call":
                    OnGetCreatedRoomID?.Invoke(JsonUtility.FromJson<WSResponse<WebRTCRoomInfo>>(json).data);
                    break;
                case "join":
                    OnGetJoinedRoomID?.Invoke(JsonUtility.FromJson<WSResponse<WebRTCRoomInfo>>(json).data);
                    break;
                case "quit":
                default:
                    break;
            }
        }

        /// <summary>
        /// The answer comes back as a "getinfo" notification raised through OnGetInfo, not through
        /// OnComplete, which only reports whether the send went out.
        /// </summary>
        public void GetInfo(Action<bool> OnComplete = null)
        {
            WSData info = new("getinfo", "notification");
            SendAsync(info, OnComplete);
        }

        public void CreateCallRoom(Action<bool> OnComplete = null)
        {
            // An empty callId with from 0 and to -1 requests a new room; its ID arrives later
            // through OnGetCreatedRoomID.
            WebRTCRoomInfo createRoom = new("", 0, -1, "call");
            SendAsync(createRoom, OnComplete);
        }

        public void JoinCallRoom(string callId, Action<bool> OnComplete = null)
        {
            WebRTCRoomInfo joinRoom = new(callId, 0, -1, "join");
            SendAsync(joinRoom, OnComplete);
        }

        public void CallNotification(string callId, string from_clientID, string to_clientID, Action<bool> OnComplete = null)
        {
            NotificationCall call = new("call", from_clientID, to_clientID, callId);
            SendAsync(call, OnComplete);
        }

        public void JoinNotification(string callId, string from_clientID, string to_clientID, Action<bool> OnComplete = null)
        {
            NotificationCall joinCall = new NotificationCall("join", from_clientID, to_clientID, callId);
            SendAsync(joinCall, OnComplete);
        }

        public void SendChat(string from_clientID, string to_clientID, string message, string username, Action<bool> OnComplete = null)
        {
            NotificationChat sendChat = new NotificationChat("chat", from_clientID, to_clientID, message, username);
            SendAsync(sendChat, OnComplete);
        }

        /// <summary>
        /// Uploads the file to the services' storage, in folder "ra", then tells the peer its path there. OnComplete
        /// reports false when the upload fails.
        /// </summary>
        public void SendFile(string from_clientID, string to_clientID, string extension, byte[] file, string markers = "", Action<bool> OnComplete = null)
        {
            // A GUID in "N" format (32 hex digits, no hyphens) names the upload, so for extension
            // "png" the path sent to the peer is "ra/<32 hex digits>.png".
            string name = Guid.NewGuid().ToString("N");
            var upload = new Dorlenia.Services.SaveObject("ra", name, extension, file);
            // The notification is sent only from this handler, after the upload reports success,
            // so the peer gets the path only once the file is stored.
            upload.OnComplete += () =>
            {
                if (upload.isSuccess)
                    NotifyFileUploaded(from_clientID, to_clientID, extension, "ra/" + name + "." + extension, markers, OnComplete);
                else
                    OnComplete?.Invoke(false);
            };
            upload.Send();
        }

        void NotifyFileUploaded(string from_clientID, string to_clientID, string extension, string path, string markers, Action<bool> OnComplete = null)
        {
            NotificationSendFile sendFile = new NotificationSendFile("sendfile", from_clientID, to_clientID, extension, path, markers);
            SendAsync(sendFile, OnComplete);
        }

        public void SendScreenshareNotification(string from_clientID, string to_clientID, bool isStarting, Action<bool> OnComplete = null)
        {
            // The peer receives the status "start" or "stop" in the screenshare payload.
            string start = isStarting ? "start" : "stop";
            NotificationScreenshare screenshare = new NotificationScreenshare("screenshare", from_clientID, to_clientID, start);
            SendAsync(screenshare, OnComplete);
        }

        public void CallCancelNotification(string callId, string from_clientID, string to_clientID, Action<bool> OnComplete = null)
        {
            NotificationCall cancelCall = new NotificationCall("cancelcall", from_clientID, to_clientID, callId);
            SendAsync(cancelCall, OnComplete);
        }

        public void SendQuit(string callId, int isCaller, Action<bool> OnComplete = null)
        {
            // The to field is the other side: isCaller 1 gives from 1 and to 0, isCaller 0 gives
            // to 1, and any other value, such as 2, also gives to 0.
            WebRTCRoomInfo quit = new(callId, isCaller, isCaller == 0 ? 1 : 0, "quit");
            SendAsync(quit, OnComplete);
        }
    }
}
