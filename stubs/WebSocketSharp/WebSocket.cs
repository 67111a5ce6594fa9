// Stand-in for websocket-sharp's client WebSocket (WebSocketSharp), over System.Net.WebSockets: the served
// WebSocketSharp-netstandard 1.0.1 connects, sends and hands on messages through delegate BeginInvoke, which .NET 10
// refuses. As in the library, the events come on a worker thread.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WebSocketSharp
{
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(string data) { Data = data; }
        public string Data { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(Exception exception) { Exception = exception; }
        public Exception Exception { get; }
    }

    public class CloseEventArgs : EventArgs
    {
    }

    public class ClientSslConfiguration
    {
        public SslProtocols EnabledSslProtocols { get; set; }
    }

    public class WebSocket
    {
        readonly Uri uri;
        readonly ClientWebSocket socket = new ClientWebSocket();
        Task sent = Task.CompletedTask;

        public WebSocket(string url) { uri = new Uri(url); }

        public ClientSslConfiguration SslConfiguration { get; } = new ClientSslConfiguration();

        public event EventHandler OnOpen;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;
        public event EventHandler<MessageEventArgs> OnMessage;

        /// <summary>Connects, then hands on each text message until the connection closes; a failure raises OnError and OnClose.</summary>
        public void ConnectAsync() => Task.Run(async () =>
        {
            try
            {
                await socket.ConnectAsync(uri, CancellationToken.None);
                OnOpen?.Invoke(this, EventArgs.Empty);
                var buffer = new byte[8192];
                using var message = new MemoryStream();
                while (true)
                {
                    WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, received.Count);
                    if (!received.EndOfMessage) continue;
                    if (received.MessageType == WebSocketMessageType.Text) OnMessage?.Invoke(this, new MessageEventArgs(Encoding.UTF8.GetString(message.ToArray())));
                    message.SetLength(0);
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e));
            }
            OnClose?.Invoke(this, new CloseEventArgs());
        });

        /// <summary>Sends after the sends asked for before, as the library keeps their order.</summary>
        public void SendAsync(string data, Action<bool> completed)
        {
            lock (socket) sent = sent.ContinueWith(_ => Send(data, completed), TaskScheduler.Default).Unwrap();
        }

        async Task Send(string data, Action<bool> completed)
        {
            bool done = false;
            try
            {
                await socket.SendAsync(Encoding.UTF8.GetBytes(data), WebSocketMessageType.Text, true, CancellationToken.None);
                done = true;
            }
            catch (Exception e)
            {
                OnError?.Invoke(this, new ErrorEventArgs(e));
            }
            completed?.Invoke(done);
        }

        /// <summary>Asks the server to close once the sends asked for are sent; OnClose follows its answer.</summary>
        public void Close()
        {
            Task before;
            lock (socket) before = sent;
            before.Wait();
            if (socket.State == WebSocketState.Open)
                socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None).Wait();
        }
    }
}

namespace WebSocketSharp
{
    /// <summary>websocket-sharp's string extension that the scripts call.</summary>
    public static class Ext
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
