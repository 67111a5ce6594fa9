// Stand-in for the awrtc WebRTC call library (Byn.Awrtc): calls pair by address through the signalling server, the
// first to Listen waits and the next one's Listen fails so that it calls; Send(string) reaches the other side as
// Message and Send(byte[]) as DataMessage. Media is kept as configured and not carried. Events are raised in Update.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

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

    /// <summary>A call through the signalling server that its network config names (stubs/Server's /signaling), over
    /// one WebSocket. Until the call connects the server answers in words: "waiting" for a Listen, "listenfailed" where
    /// another waits on the address, "callfailed" for a Call where no one waits, "accepted" to both once a Call pairs
    /// them. Then each text or binary message is the other side's, and the socket's closing ends the call.</summary>
    internal sealed class SignalingCall : ICall
    {
        static int lastId;

        readonly Queue<CallEventArgs> pending = new Queue<CallEventArgs>();
        readonly ClientWebSocket socket = new ClientWebSocket();
        readonly string url;
        MediaConfig config;
        ConnectionId peerId = ConnectionId.INVALID;
        string address;
        bool muted;
        float volume = 1;

        public SignalingCall(string url) { this.url = url; }

        public event EventHandler<CallEventArgs> CallEvent;
        /// <summary>
        /// This stub ignores LocalFrameEvents and never raises FrameUpdate, unlike awrtc, which
        /// delivers local frames when it is set.
        /// </summary>
        public bool LocalFrameEvents { get; set; }

        void Raise(CallEventArgs e) { lock (pending) pending.Enqueue(e); }

        public void Configure(MediaConfig config)
        {
            // This stub always completes. In awrtc, Configure can raise ConfigurationFailed, for
            // example when no device is available.
            this.config = config.DeepClone();
            Raise(new CallEventArgs(CallEventType.ConfigurationComplete));
        }

        public void Listen(string address) => Command("listen", address, CallEventType.ListeningFailed);

        public void Call(string address) => Command("call", address, CallEventType.ConnectionFailed);

        /// <summary>Sends a command on the address, connecting first; a server that can't be reached fails it.</summary>
        void Command(string verb, string address, CallEventType failure)
        {
            this.address = address;
            try
            {
                if (socket.State == WebSocketState.None)
                {
                    socket.ConnectAsync(new Uri(url), CancellationToken.None).GetAwaiter().GetResult();
                    Task.Run(Receive);
                }
                if (!Transmit(Encoding.UTF8.GetBytes(verb + " " + address), WebSocketMessageType.Text)) throw new WebSocketException("the connection is closed");
            }
            catch (Exception e)
            {
                Raise(new ErrorEventArgs(failure, "Signalling server " + url + ": " + e.Message));
            }
        }

        /// <summary>Sends a message; false once the socket is closed.</summary>
        bool Transmit(byte[] data, WebSocketMessageType type)
        {
            try
            {
                lock (socket) socket.SendAsync(data, type, true, CancellationToken.None).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>The socket's thread: it queues the events that the server's messages make, for Update.</summary>
        async Task Receive()
        {
            var buffer = new byte[8192];
            using var message = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, received.Count);
                    if (!received.EndOfMessage) continue;
                    byte[] data = message.ToArray();
                    message.SetLength(0);
                    string text = received.MessageType == WebSocketMessageType.Text ? Encoding.UTF8.GetString(data) : null;
                    if (peerId != ConnectionId.INVALID)
                        Raise(text != null ? new MessageEventArgs(peerId, text) : new DataMessageEventArgs(peerId, data));
                    else if (text == "accepted")
                        Raise(new CallAcceptedEventArgs(peerId = new ConnectionId((short)Interlocked.Increment(ref lastId))));
                    else
                        Raise(text == "waiting" ? new WaitForIncomingCallEventArgs(address)
                            : text == "listenfailed" ? new ErrorEventArgs(CallEventType.ListeningFailed, "Address " + address + " is in use")
                            : new ErrorEventArgs(CallEventType.ConnectionFailed, "No one waits on " + address));
                }
            }
            catch (WebSocketException) { }
            catch (ObjectDisposedException) { }
            if (peerId != ConnectionId.INVALID) Raise(new CallEndedEventArgs(peerId));
            lock (socket) socket.Dispose();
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

        public void Send(string message)
        {
            // This stub sends only to its single peer, while awrtc sends to every connection.
            if (peerId != ConnectionId.INVALID) Transmit(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text);
        }

        /// <summary>
        /// This stub ignores reliable, while awrtc picks its reliable or unreliable channel by it.
        /// </summary>
        public bool Send(byte[] data, bool reliable, ConnectionId id) => peerId != ConnectionId.INVALID && id == peerId && Transmit(data, WebSocketMessageType.Binary);

        /// <summary>Data is sent before Send returns, so nothing stays buffered.</summary>
        public int GetBufferedAmount(ConnectionId id, bool reliable) => 0;

        /// <summary>No media crosses, so the other side has no tracks.</summary>
        public bool HasAudioTrack(ConnectionId id) => false;
        public bool HasVideoTrack(ConnectionId id) => false;
        /// <summary>
        /// This stub only stores the volume and mute state. Nothing is played, so they have no
        /// effect.
        /// </summary>
        public void SetVolume(float volume, ConnectionId id) => this.volume = volume;
        public void SetMute(bool mute) => muted = mute;
        public bool IsMute() => muted;

        /// <summary>Ends the call: the socket closes, so the server frees the address and ends the other side's call.</summary>
        public void Dispose()
        {
            lock (socket)
                if (socket.State == WebSocketState.Open) socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }
    }
}
