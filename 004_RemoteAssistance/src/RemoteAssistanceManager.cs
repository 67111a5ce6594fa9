using System;
using Dorlenia;

namespace RemoteAssistance
{
    /// <summary>
    /// The servers a remote-assistance session uses: the notification server (presence and call set-up) and the
    /// signaling and ICE servers of the WebRTC call.
    /// </summary>
    public class RemoteAssistanceConfig
    {
        public string notificationServerUri;
        public string signalingServerUri;
        public string iceServerUri;
        public string iceServerUsername;
        public string iceServerPassword;
        public string iceServerUri2;
    }

    /// <summary>
    /// The call being set up or held: the room both sides join and the other user.
    /// </summary>
    public class CallData
    {
        public string RoomCallID;
        public string OtherUserClientID;
        public string OtherUserClientName;
    }

    /// <summary>
    /// Hub of remote assistance: owns the connection to the notification server, this client's id there and its
    /// status on the services (ra/postRAUser), and the call data. An operator calls an assistant: StartCall creates
    /// a room and notifies the assistant; the assistant accepts by joining the room, which notifies the operator.
    /// Both then join the room's WebRTC call through CallManager. The screens follow through the static events.
    /// </summary>
    public class RemoteAssistanceManager : LazyCreateSingleton<RemoteAssistanceManager>
    {
        public static event Action OnConnected;
        public static event Action<string> OnFailConnectToWebSocket;
        // Operator side
        public static event Action OnStartCreatingCallRoom;
        public static event Action OnCallRoomCreated;
        public static event Action OnOtherUserJoinCall;
        // Assistant side
        public static event Action OnReceivedCallNotification;
        public static event Action OnCancelCallFromOtherUser;
        public static event Action OnAcceptIncomingCall;
        // Both sides
        public static event Action OnQuitCall;
        public static event Action OnOtherUserQuitCall;
        public static event Action<NotificationScreenshare> OnGetScreenshareFromOtherUser;

        public RemoteAssistanceConfig Config { get; private set; }
        public CallData CallData { get; private set; } = new CallData();
        public bool IsInCall { get; private set; }

        NotificationServer notificationServer;
        string clientID;
        bool isCaller;

        public void Init(RemoteAssistanceConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Connects to the notification server, asks for this client's id and posts this user as available; then
        /// OnConnected. A connection that closes before that raises OnFailConnectToWebSocket.
        /// </summary>
        public void Connect()
        {
            // A connection already open (an assistant back from a call) is kept.
            if (notificationServer != null)
            {
                if (clientID != null)
                    OnConnected?.Invoke();
                return;
            }

            clientID = null;
            notificationServer = new NotificationServer();
            notificationServer.OnOpen += () => notificationServer.GetInfo();
            notificationServer.OnDisconnect += Disconnected;
            notificationServer.OnGetInfo += info =>
            {
                clientID = info.clientID;
                SetUserStatusOnServer(EStatus.available, success =>
                {
                    if (success)
                        OnConnected?.Invoke();
                    else
                        OnFailConnectToWebSocket?.Invoke("RA_CONNECTION_FAILED");
                });
            };
            notificationServer.OnGetCreatedRoomID += CallRoomCreated;
            notificationServer.OnGetJoinedRoomID += room => notificationServer.JoinNotification(room.callId, clientID, CallData.OtherUserClientID);
            notificationServer.OnReceiveCall += ReceiveCall;
            notificationServer.OnJoin += OtherUserJoined;
            notificationServer.OnCancelCall += call =>
            {
                CallData = new CallData();
                OnCancelCallFromOtherUser?.Invoke();
            };
            notificationServer.OnGetScreenshare += screenshare => OnGetScreenshareFromOtherUser?.Invoke(screenshare);
            notificationServer.Connect(Config.notificationServerUri);
        }

        void Disconnected()
        {
            bool wasConnected = clientID != null;
            notificationServer = null;
            clientID = null;
            IsInCall = false;
            if (!wasConnected)
                OnFailConnectToWebSocket?.Invoke("RA_CONNECTION_FAILED");
        }

        /// <summary>
        /// Posts this user as offline and closes the connection to the notification server.
        /// </summary>
        public void QuitWebSocket()
        {
            if (notificationServer == null)
                return;

            SetUserStatusOnServer(EStatus.offline, null);
            notificationServer.OnDisconnect -= Disconnected;
            notificationServer.Disconnect();
            notificationServer = null;
            IsInCall = false;
        }

        /// <summary>
        /// Operator: asks the server for a new room; the user is called once the room exists.
        /// </summary>
        public void StartCall(RemoteUser user)
        {
            isCaller = true;
            CallData = new CallData { OtherUserClientID = user.value.clientID, OtherUserClientName = user.value.user };
            OnStartCreatingCallRoom?.Invoke();
            notificationServer.CreateCallRoom();
        }

        void CallRoomCreated(WebRTCRoomInfo room)
        {
            CallData.RoomCallID = room.callId;
            notificationServer.CallNotification(room.callId, clientID, CallData.OtherUserClientID);
            OnCallRoomCreated?.Invoke();
        }

        void ReceiveCall(NotificationCall call)
        {
            isCaller = false;
            CallData = new CallData { RoomCallID = call.callId, OtherUserClientID = call.from_clientID };
            OnReceivedCallNotification?.Invoke();
        }

        /// <summary>
        /// Assistant: joins the room of the call received; the server's answer notifies the caller.
        /// </summary>
        public void AcceptIncomingCall()
        {
            IsInCall = true;
            notificationServer.JoinCallRoom(CallData.RoomCallID);
            SetUserStatusOnServer(EStatus.busy, null);
            OnAcceptIncomingCall?.Invoke();
        }

        void OtherUserJoined(NotificationCall call)
        {
            IsInCall = true;
            SetUserStatusOnServer(EStatus.busy, null);
            OnOtherUserJoinCall?.Invoke();
        }

        /// <summary>
        /// Operator: withdraws the call before it is accepted.
        /// </summary>
        public void CancelCall(string otherUserClientID, string roomCallID)
        {
            notificationServer.CallCancelNotification(roomCallID, clientID, otherUserClientID);
            CallData = new CallData();
        }

        public void LeaveCall()
        {
            notificationServer?.SendQuit(CallData.RoomCallID, isCaller ? 1 : 0);
            IsInCall = false;
            OnQuitCall?.Invoke();
        }

        /// <summary>
        /// Called by CallManager when the other side ends the call.
        /// </summary>
        public void OnOtherUserQuit()
        {
            IsInCall = false;
            OnOtherUserQuitCall?.Invoke();
        }

        public void Screenshare(bool isStarting)
        {
            notificationServer.SendScreenshareNotification(clientID, CallData.OtherUserClientID, isStarting);
        }

        public void SetUserStatusOnServer(EStatus status, Action<bool> onComplete)
        {
            var post = new PostRAUser(clientID, status);
            post.OnComplete += () => onComplete?.Invoke(post.isSuccess);
            post.Send();
        }
    }
}
