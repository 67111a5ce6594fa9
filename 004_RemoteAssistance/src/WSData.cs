/*
 * Message types exchanged with the WebSocket server, serialized by Unity's JsonUtility, which
 * writes the public fields of a Serializable class. Every message carries action and name: action
 * chooses the handler family ("webrtc" for room messages, "notification" for peer notifications),
 * and name chooses the operation within it. Each subclass fixes its action in its constructor. The
 * same classes serve as payload types when replies are parsed.
 */
using System;
using UnityEngine;

namespace RemoteAssistance
{
    [Serializable]
    public class WSData
    {
        public string action;
        public string name;
        public WSData(string name, string action)
        {
            this.name = name;
            this.action = action;
        }

        /// <summary>
        /// JsonUtility writes the fields of the runtime type, so a subclass instance yields its own
        /// fields along with action and name; SendAsync sends this string.
        /// </summary>
        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }

    [Serializable]
    public class WebRTCRoomInfo : WSData
    {
        /// <summary>
        /// callId, from and to are plain values, not client IDs: NotificationServer sends 0 and -1
        /// for create and join, and a caller-flag pair for quit.
        /// </summary>
        public string callId;
        public int from;
        public int to;

        /// <summary>
        /// Set to an empty object in the constructor, so outgoing JSON contains an empty data
        /// object.
        /// </summary>
        public EmptyData data;

        public WebRTCRoomInfo(string callId, int from, int to, string name) : base(name, "webrtc")
        {
            this.callId = callId;
            this.from = from;
            this.to = to;
            this.data = new EmptyData();
        }
    }

    [Serializable]
    public class EmptyData
    {
    }

    [Serializable]
    public class NotificationCall : WSData
    {
        /// <summary>
        /// Client IDs of the two peers: from_clientID is the sender and to_clientID the recipient.
        /// </summary>
        public string from_clientID;
        public string to_clientID;
        public string callId;

        public NotificationCall(string name, string from_clientID, string to_clientID, string callId) : base(name, "notification")
        {
            this.from_clientID = from_clientID;
            this.to_clientID = to_clientID;
            this.callId = callId;
        }
    }

    [Serializable]
    public class NotificationInfo : WSData
    {
        public string clientID;

        public NotificationInfo(string name, string clientID) : base(name, "notification")
        {
            this.clientID = clientID;
        }
    }

    [Serializable]
    public class NotificationStatus : WSData
    {
        public string from_clientID;
        public string status;
        public string from_user;
        public string company;
        public NotificationStatus(string name, string from_user, string company, string from_clientID, string status) : base(name, "notification")
        {
            this.status = status;
            this.from_clientID = from_clientID;
            this.from_user = from_user;
            this.company = company;
        }
    }

    [Serializable]
    public class NotificationChat : WSData
    {
        public string from_clientID;
        public string to_clientID;
        public string message;
        public string from_user;
        public NotificationChat(string name, string from_clientID, string to_clientID, string message, string from_user = "") : base(name, "notification")
        {
            this.from_clientID = from_clientID;
            this.to_clientID = to_clientID;
            this.message = message;
            this.from_user = from_user;
        }
    }

    [Serializable]
    public class NotificationSendFile : WSData
    {
        public string from_clientID;
        public string to_clientID;
        public string extension;
        /// <summary>
        /// Holds the storage path written by SendFile, such as "ra/&lt;name&gt;.pdf", not the file
        /// bytes.
        /// </summary>
        public string file;
        /// <summary>
        /// "" means a plain file, and the receiving NotificationServer picks its event by this.
        /// </summary>
        public string markers;

        public NotificationSendFile(string name, string from_clientID, string to_clientID, string extension, string file, string markers) : base(name, "notification")
        {
            this.from_clientID = from_clientID;
            this.to_clientID = to_clientID;
            this.extension = extension;
            this.file = file;
            this.markers = markers;
        }
    }

    [Serializable]
    public class NotificationScreenshare : WSData
    {
        public string from_clientID;
        public string to_clientID;
        /// <summary>
        /// Either "start" or "stop" when built by SendScreenshareNotification.
        /// </summary>
        public string status;

        public NotificationScreenshare(string name, string from_clientID, string to_clientID, string status) : base(name, "notification")
        {
            this.from_clientID = from_clientID;
            this.to_clientID = to_clientID;
            this.status = status;
        }
    }
}
