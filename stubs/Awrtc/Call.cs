// Stand-in for the awrtc WebRTC call library (Byn.Awrtc): calls in one process pair by address, the first to Listen
// waits and the next one's Listen fails so that it calls; Send(string) reaches the other side as Message and
// Send(byte[]) as DataMessage. Media is kept as configured and not carried. Events are raised in Update.
using System;
using System.Collections.Generic;

namespace Byn.Awrtc
{
    public enum FramePixelFormat { RGBA_32 }

    public enum CallEventType
    {
        WaitForIncomingCall = 1, CallAccepted = 2, CallEnded = 3, FrameUpdate = 4, Message = 5, ConnectionFailed = 6,
        ListeningFailed = 7, ConfigurationComplete = 8, ConfigurationFailed = 9, DataMessage = 10
    }

    public struct ConnectionId : IEquatable<ConnectionId>
    {
        public static readonly ConnectionId INVALID = new ConnectionId(-1);
        readonly short id;

        public ConnectionId(short id) { this.id = id; }

        public bool Equals(ConnectionId other) => id == other.id;
        public override bool Equals(object obj) => obj is ConnectionId other && Equals(other);
        public override int GetHashCode() => id;
        public static bool operator ==(ConnectionId a, ConnectionId b) => a.id == b.id;
        public static bool operator !=(ConnectionId a, ConnectionId b) => a.id != b.id;
        public override string ToString() => id.ToString();
    }

    public class MediaConfig
    {
        public bool Audio { get; set; } = true;
        public bool Video { get; set; } = true;
        public string VideoDeviceName { get; set; } = "";
        public FramePixelFormat Format { get; set; }
        public int? MinWidth { get; set; }
        public int? MinHeight { get; set; }
        public int? MaxWidth { get; set; }
        public int? MaxHeight { get; set; }
        public int? IdealWidth { get; set; }
        public int? IdealHeight { get; set; }
        public int? IdealFrameRate { get; set; }

        public virtual MediaConfig DeepClone() => (MediaConfig)MemberwiseClone();
    }

    public class IceServer
    {
        public IceServer(string url, string username = null, string credential = null)
        {
            Urls = new List<string> { url };
            Username = username;
            Credential = credential;
        }

        public List<string> Urls { get; }
        public string Username { get; }
        public string Credential { get; }
    }

    public class NetworkConfig
    {
        public List<IceServer> IceServers { get; } = new List<IceServer>();
        public string SignalingUrl { get; set; }
        public bool KeepSignalingAlive { get; set; }
    }

    public class CallEventArgs : EventArgs
    {
        public CallEventArgs(CallEventType type) { Type = type; }
        public CallEventType Type { get; }
    }

    public class WaitForIncomingCallEventArgs : CallEventArgs
    {
        public WaitForIncomingCallEventArgs(string address) : base(CallEventType.WaitForIncomingCall) { Address = address; }
        public string Address { get; }
    }

    public class CallAcceptedEventArgs : CallEventArgs
    {
        public CallAcceptedEventArgs(ConnectionId connectionId) : base(CallEventType.CallAccepted) { ConnectionId = connectionId; }
        public ConnectionId ConnectionId { get; }
    }

    public class CallEndedEventArgs : CallEventArgs
    {
        public CallEndedEventArgs(ConnectionId connectionId) : base(CallEventType.CallEnded) { ConnectionId = connectionId; }
        public ConnectionId ConnectionId { get; }
    }

    public class ErrorEventArgs : CallEventArgs
    {
        public ErrorEventArgs(CallEventType type, string info) : base(type) { Info = info; }
        public string Info { get; }
    }

    public class MessageEventArgs : CallEventArgs
    {
        public MessageEventArgs(ConnectionId connectionId, string content) : base(CallEventType.Message) { ConnectionId = connectionId; Content = content; }
        public ConnectionId ConnectionId { get; }
        public string Content { get; }
    }

    public class DataMessageEventArgs : CallEventArgs
    {
        public DataMessageEventArgs(ConnectionId connectionId, byte[] content) : base(CallEventType.DataMessage) { ConnectionId = connectionId; Content = content; }
        public ConnectionId ConnectionId { get; }
        public byte[] Content { get; }
    }

    public class FrameUpdateEventArgs : CallEventArgs
    {
        public FrameUpdateEventArgs(ConnectionId connectionId, bool isRemote) : base(CallEventType.FrameUpdate) { ConnectionId = connectionId; IsRemote = isRemote; }
        public ConnectionId ConnectionId { get; }
        public bool IsRemote { get; }
    }

    public interface ICall : IDisposable
    {
        event EventHandler<CallEventArgs> CallEvent;
        bool LocalFrameEvents { get; set; }
        void Configure(MediaConfig config);
        void Listen(string address);
        void Call(string address);
        void Update();
        void Send(string message);
        bool Send(byte[] data, bool reliable, ConnectionId id);
        int GetBufferedAmount(ConnectionId id, bool reliable);
        bool HasAudioTrack(ConnectionId id);
        bool HasVideoTrack(ConnectionId id);
        void SetVolume(float volume, ConnectionId id);
        void SetMute(bool mute);
        bool IsMute();
    }

    /// <summary>A call of this process: the first Listen on an address waits there, a Call to it connects both.</summary>
    internal sealed class LocalCall : ICall
    {
        static readonly Dictionary<string, LocalCall> listening = new Dictionary<string, LocalCall>();
        static short lastId;

        readonly Queue<CallEventArgs> pending = new Queue<CallEventArgs>();
        MediaConfig config;
        LocalCall peer;
        ConnectionId peerId = ConnectionId.INVALID;
        string address;
        bool muted;
        float volume = 1;

        public event EventHandler<CallEventArgs> CallEvent;
        public bool LocalFrameEvents { get; set; }

        void Raise(CallEventArgs e) { lock (pending) pending.Enqueue(e); }

        public void Configure(MediaConfig config)
        {
            this.config = config.DeepClone();
            Raise(new CallEventArgs(CallEventType.ConfigurationComplete));
        }

        public void Listen(string address)
        {
            lock (listening)
            {
                if (listening.ContainsKey(address))
                {
                    Raise(new ErrorEventArgs(CallEventType.ListeningFailed, "Address " + address + " is in use"));
                    return;
                }
                listening[address] = this;
                this.address = address;
            }
            Raise(new WaitForIncomingCallEventArgs(address));
        }

        public void Call(string address)
        {
            lock (listening)
            {
                if (!listening.TryGetValue(address, out LocalCall host) || host.peer != null || host == this)
                {
                    Raise(new ErrorEventArgs(CallEventType.ConnectionFailed, "No one waits on " + address));
                    return;
                }
                var id = new ConnectionId(++lastId);
                peer = host;
                peerId = id;
                host.peer = this;
                host.peerId = id;
                host.Raise(new CallAcceptedEventArgs(id));
                Raise(new CallAcceptedEventArgs(id));
            }
        }

        public void Update()
        {
            while (true)
            {
                CallEventArgs e;
                lock (pending)
                {
                    if (pending.Count == 0) return;
                    e = pending.Dequeue();
                }
                CallEvent?.Invoke(this, e);
            }
        }

        public void Send(string message) => peer?.Raise(new MessageEventArgs(peerId, message));

        public bool Send(byte[] data, bool reliable, ConnectionId id)
        {
            if (peer == null || id != peerId) return false;
            peer.Raise(new DataMessageEventArgs(peerId, (byte[])data.Clone()));
            return true;
        }

        /// <summary>Sent data reaches the other side at once, so nothing stays buffered.</summary>
        public int GetBufferedAmount(ConnectionId id, bool reliable) => 0;

        public bool HasAudioTrack(ConnectionId id) => id == peerId && peer?.config != null && peer.config.Audio;
        public bool HasVideoTrack(ConnectionId id) => id == peerId && peer?.config != null && peer.config.Video;
        public void SetVolume(float volume, ConnectionId id) => this.volume = volume;
        public void SetMute(bool mute) => muted = mute;
        public bool IsMute() => muted;

        /// <summary>Ends the call: the other side gets CallEnded, and the address is free again.</summary>
        public void Dispose()
        {
            lock (listening)
            {
                if (address != null && listening.TryGetValue(address, out LocalCall host) && host == this) listening.Remove(address);
                if (peer != null)
                {
                    peer.Raise(new CallEndedEventArgs(peerId));
                    if (peer.address != null && listening.TryGetValue(peer.address, out LocalCall other) && other == peer)
                        listening.Remove(peer.address);
                    peer.peer = null;
                    peer = null;
                }
            }
        }
    }
}
