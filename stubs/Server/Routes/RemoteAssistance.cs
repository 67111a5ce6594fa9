// Stand-in for the remote-assistance servers: the notification WebSocket at "/notifications" (it gives each client an
// id, opens call rooms and relays each notification to the client it names), the call library's signalling WebSocket
// at "/signaling" (it pairs the two calls of an address and hands on what they send) and the services' ra/* routes
// (the status each user posts, kept in ra/users.json of the data folder, and the assistants and administrators available).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StandInServer.Routes
{
    public static class RemoteAssistance
    {
        public static void Map(WebApplication app, Store store)
        {
            var clients = new ConcurrentDictionary<string, WebSocket>();
            var rooms = new ConcurrentDictionary<string, bool>();
            var gate = new object();

            void Answer(string client, JsonNode data, string error = null, string failed = null)
            {
                if (clients.TryGetValue(client, out WebSocket socket))
                    Send(socket, Envelope(data, error, failed));
            }

            // Answers come in the envelope {status, result, message, data}; an error echoes the failed request in
            // result, which the client may send again.
            void Handle(string client, string text)
            {
                JsonNode request = JsonNode.Parse(text);
                string action = (string)request["action"], name = (string)request["name"], callId = (string)request["callId"];
                if (action == "notification" && name == "getinfo")
                    Answer(client, new JsonObject { ["action"] = action, ["name"] = name, ["clientID"] = client });
                else if (action == "notification")
                {
                    if (clients.TryGetValue((string)request["to_clientID"] ?? "", out WebSocket to))
                        Send(to, Envelope(request));
                    else
                        Answer(client, null, "Client not connected", text);
                }
                else if (name == "call")
                {
                    request["callId"] = Guid.NewGuid().ToString("N");
                    rooms[(string)request["callId"]] = true;
                    Answer(client, request);
                }
                else if (name == "join" && rooms.ContainsKey(callId ?? ""))
                    Answer(client, request);
                else if (name == "quit")
                {
                    rooms.TryRemove(callId ?? "", out _);
                    Answer(client, request);
                }
                else
                    Answer(client, null, "Unknown request or call", text);
            }

            app.Map("/notifications", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                string client = Guid.NewGuid().ToString("N");
                using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
                // On shutdown the socket is aborted from a worker thread, so that the rest of this request does not run
                // on the thread that stops the server.
                using CancellationTokenRegistration stopping = app.Lifetime.ApplicationStopping.Register(() => Task.Run(socket.Abort));
                clients[client] = socket;
                try
                {
                    while (await Receive(socket, context.RequestAborted) is (byte[] data, _))
                        Handle(client, Encoding.UTF8.GetString(data));
                }
                catch (OperationCanceledException) { }
                catch (WebSocketException) { }
                finally
                {
                    clients.TryRemove(client, out _);
                }
            });

            // A call's first word is "listen ADDRESS", which waits on the address ("waiting", or "listenfailed" where
            // another waits there), or "call ADDRESS", which pairs it with the one waiting there ("accepted" to both, or
            // "callfailed"). Then each message goes to the other side as it came; when one side goes, the other's
            // socket is closed.
            var waiting = new Dictionary<string, WebSocket>();
            var peers = new Dictionary<WebSocket, WebSocket>();
            app.Map("/signaling", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
                using CancellationTokenRegistration stopping = app.Lifetime.ApplicationStopping.Register(() => Task.Run(socket.Abort));
                string address = null;
                try
                {
                    while (await Receive(socket, context.RequestAborted) is (byte[] data, bool text))
                    {
                        WebSocket other;
                        // The answers go out under the lock, so that "accepted" reaches both before either's messages.
                        lock (peers)
                            if (!peers.TryGetValue(socket, out other) && Encoding.UTF8.GetString(data).Split(' ', 2) is [string verb, string to])
                            {
                                string answer = "callfailed";
                                if (verb == "listen")
                                    answer = waiting.TryAdd(address = to, socket) ? "waiting" : "listenfailed";
                                else if (verb == "call" && waiting.Remove(to, out WebSocket host))
                                {
                                    (peers[socket], peers[host]) = (host, socket);
                                    Send(host, Encoding.UTF8.GetBytes(answer = "accepted"));
                                }
                                Send(socket, Encoding.UTF8.GetBytes(answer));
                            }
                        if (other != null)
                            Send(other, data, text);
                    }
                }
                catch (OperationCanceledException) { }
                catch (WebSocketException) { }
                finally
                {
                    lock (peers)
                    {
                        if (address != null && waiting.TryGetValue(address, out WebSocket self) && self == socket)
                            waiting.Remove(address);
                        if (peers.Remove(socket, out WebSocket other) && peers.Remove(other))
                            lock (other)
                                if (other.State == WebSocketState.Open)
                                    other.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).GetAwaiter().GetResult();
                    }
                }
            });

            app.MapPost("/ra/postRAUser", async (HttpRequest request) =>
            {
                if (store.UserOf(request) == null) return Results.Unauthorized();
                JsonNode post = await JsonNode.ParseAsync(request.Body);
                lock (gate)
                {
                    JsonObject users = store.Read("ra/users.json") as JsonObject ?? new JsonObject();
                    users[$"{post["company"]}/{post["productID"]}/{post["user"]}"] = post;
                    store.Write("ra/users.json", users);
                }
                return Services.Reply(null);
            });

            // The users of the asker's company and product who take calls (assistants and administrators), other than the
            // asker, whose last status is available.
            app.MapGet("/ra/getAvailableRAUsers", (HttpRequest request) =>
            {
                if (store.UserOf(request) == null) return Results.Unauthorized();
                var q = request.Query;
                var users = new JsonArray();
                lock (gate)
                    foreach (var (_, post) in store.Read("ra/users.json") as JsonObject ?? new JsonObject())
                        if ((string)post["company"] == q["company"] && (string)post["productID"] == q["productID"]
                            && (string)post["user"] != q["user"] && (string)post["status"] == "available"
                            && (string)post["role"] is "assistant" or "administrator")
                            users.Add(new JsonObject { ["value"] = post.DeepClone() });
                return Services.Reply(null, new JsonObject { ["Users"] = users });
            });
        }

        static JsonObject Envelope(JsonNode data, string error = null, string failed = null) => new JsonObject
        {
            ["status"] = error == null ? "ok" : "error",
            ["result"] = failed,
            ["message"] = error ?? "",
            ["data"] = data?.DeepClone(),
        };

        static void Send(WebSocket socket, JsonNode message) => Send(socket, Encoding.UTF8.GetBytes(message.ToJsonString()));

        static void Send(WebSocket socket, byte[] data, bool text = true)
        {
            lock (socket)
                if (socket.State == WebSocketState.Open)
                    socket.SendAsync(data, text ? WebSocketMessageType.Text : WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        /// <summary>The next message and whether it is text, or null once the client closes.</summary>
        static async Task<(byte[], bool)?> Receive(WebSocket socket, CancellationToken stop)
        {
            var buffer = new byte[4096];
            using var message = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult received = await socket.ReceiveAsync(buffer, stop);
                if (received.MessageType == WebSocketMessageType.Close)
                {
                    if (socket.State == WebSocketState.CloseReceived)
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, stop);
                    return null;
                }
                message.Write(buffer, 0, received.Count);
                if (received.EndOfMessage) return (message.ToArray(), received.MessageType == WebSocketMessageType.Text);
            }
        }
    }
}
