using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Dorlenia.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using RemoteAssistance;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.RemoteAssistance
{
    /// <summary>
    /// Ann, an operator, runs the program (RemoteAssistanceManager and the call screen) against stubs/Server. Bob, an
    /// assistant on another machine, is played with the same project classes: his own notification server
    /// connection and call, and his own session for the status posts. Carl is another operator.
    /// </summary>
    public class RemoteAssistanceTests : EngineTest
    {
        readonly string data;
        readonly WebApplication server;
        readonly RemoteAssistanceConfig config;
        readonly UserSession bob, carl;

        public RemoteAssistanceTests()
        {
            data = Path.Combine(WorkDir, "server");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "users.json"),
                "[{\"user\":\"ann\",\"password\":\"a\",\"role\":\"operator\"},{\"user\":\"bob\",\"password\":\"b\",\"role\":\"assistant\"}," +
                "{\"user\":\"carl\",\"password\":\"c\",\"role\":\"operator\"}]");
            server = StandInServer.Server.Start(data, 0);
            typeof(ServicesManager).GetMethod("OnApplicationStart", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            Services.microservicesStrategyURL = StandInServer.Server.BaseUrl(server);
            string ws = Services.microservicesStrategyURL.Replace("http", "ws");
            config = new RemoteAssistanceConfig { notificationServerUri = ws + "/notifications", signalingServerUri = ws + "/signaling" };
            bob = LogIn("bob", "b");
            carl = LogIn("carl", "c");
            LogIn("ann", "a");
        }

        public override void Dispose()
        {
            EngineLoop.Quit();
            Stop(server);
            base.Dispose();
        }

        static DorleniaServicesManager Services => ServicesManager.Instance.dorleniaSettings;
        static RemoteAssistanceManager Manager => RemoteAssistanceManager.instance;

        static UserSession LogIn(string user, string password)
        {
            EngineLoop.Frame();
            var login = new Login(user, password);
            login.Send();
            Assert.True(EngineLoop.RunUntil(() => login.isCompleted) && login.isSuccess, login.error);
            return Services.Session;
        }

        /// <summary>Sends as another user: the request takes the session when it is sent.</summary>
        static void As(UserSession user, Action send)
        {
            PropertyInfo session = typeof(DorleniaServicesManager).GetProperty(nameof(DorleniaServicesManager.Session));
            UserSession own = Services.Session;
            session.SetValue(Services, user);
            send();
            session.SetValue(Services, own);
        }

        RemoteUser[] Available(UserSession asker = null)
        {
            var get = new GetAvailableRAUsers();
            bool done = false;
            get.OnCompleteRequest += () => done = true;
            As(asker ?? Services.Session, get.Send);
            Assert.True(EngineLoop.RunUntil(() => done) && get.isSuccess, get.Error);
            return get.users.Users;
        }

        /// <summary>The status the user last posted, as the server keeps it.</summary>
        string Status(string user) =>
            (string)server.Services.GetRequiredService<StandInServer.Store>().Read("ra/users.json").AsObject().Single(u => (string)u.Value["user"] == user).Value["status"];

        /// <summary>A client on another machine: its connection to the notification server, its status posted available.</summary>
        sealed class Peer
        {
            public readonly NotificationServer server = new NotificationServer();
            public string id;
            public PostRAUser post;

            public Peer(string uri, UserSession user)
            {
                server.OnOpen += () => server.GetInfo();
                server.OnGetInfo += info =>
                {
                    id = info.clientID;
                    post = new PostRAUser(id, EStatus.available);
                    As(user, post.Send);
                };
                server.Connect(uri);
                Assert.True(EngineLoop.RunUntil(() => post != null && post.isCompleted));
            }
        }

        Peer ConnectBoth()
        {
            bool connected = false;
            RemoteAssistanceManager.OnConnected += () => connected = true;
            Manager.Init(config);
            Manager.Connect();
            var peer = new Peer(config.notificationServerUri, bob);
            Assert.True(EngineLoop.RunUntil(() => connected));
            return peer;
        }

        /// <summary>The call screen as 005's RemoteAssistanceCallUI drives it: set up when WebRTC is ready, join when connecting.</summary>
        class CallScreen : RACallUI
        {
            public bool connected, closed;

            public void Wire(CallManager manager) { callManager = manager; messageInputField = gameObject.AddComponent<TMP_InputField>(); }

            protected override void WebRTCReady() => callManager.SetupCall();
            protected override void ConnectingToOtherUser() => callManager.Join();
            protected override void Connected() => connected = true;
            protected override void CloseCall(bool closedBySelf) => closed = true;
            protected override void OnStartSelectFile() { }
            protected override void OnSuccessSelectFile(RAFile file) { }
            protected override void OnFailSelectFile(string error) { }
            protected override void OnStartSendFile(RAFile file) { }
            protected override void OnProgressSendFile(RAFile file, float progress) { }
            protected override void OnSuccessSendFile(RAFile file) { }
            protected override void OnFailSendFile(RAFile file) { }
            protected override void OnStartReceiveScreenshare() { }
            protected override void OnStopReceiveScreenshare() { }
            protected override void OnFailConnection() { }
        }

        /// <summary>Ann calls Bob, who accepts by joining the room; both open their call, which joins the room's call.</summary>
        (CallScreen, CallManager) Call(Peer peer)
        {
            string caller = null;
            peer.server.OnReceiveCall += call => { caller = call.from_clientID; peer.server.JoinCallRoom(call.callId); };
            peer.server.OnGetJoinedRoomID += room => peer.server.JoinNotification(room.callId, peer.id, caller);
            bool joined = false;
            RemoteAssistanceManager.OnOtherUserJoinCall += () => joined = true;
            Manager.StartCall(Assert.Single(Available()));
            Assert.True(EngineLoop.RunUntil(() => joined) && Manager.IsInCall);

            CallScreen screen;
            using (EngineLoop.DeferAwake())
            {
                screen = new GameObject("ann's call").AddComponent<CallScreen>();
                screen.Wire(screen.gameObject.AddComponent<CallManager>());
            }
            var bobCall = new GameObject("bob's call").AddComponent<CallManager>();
            bobCall.OnSetupDoneWebRTC += bobCall.SetupCall;
            bobCall.OnStartConnectingWebRTC += bobCall.Join;
            bool bobConnected = false;
            bobCall.OnConnectedWebRTC += () => bobConnected = true;
            Assert.True(EngineLoop.RunUntil(() => screen.connected && bobConnected));
            return (screen, bobCall);
        }

        [Fact]
        public void BothClientsConnectAndEachOperatorListsTheAssistantAlone()
        {
            Peer peer = ConnectBoth();
            new Peer(config.notificationServerUri, carl);
            UserStatusPost seenByAnn = Assert.Single(Available()).value;

            Assert.Equal(("bob", peer.id), (seenByAnn.user, seenByAnn.clientID));
            Assert.Equal("bob", Assert.Single(Available(carl)).value.user);
            Assert.Equal("available", Status("ann"));
        }

        [Fact]
        public void CancelAndLeaveEndTheCallAndResetStatus()
        {
            Peer peer = ConnectBoth();
            string offered = null, cancelled = null;
            peer.server.OnReceiveCall += call => offered = call.callId;
            peer.server.OnCancelCall += call => cancelled = call.callId;
            Manager.StartCall(Assert.Single(Available()));
            Assert.True(EngineLoop.RunUntil(() => offered != null));
            Manager.CancelCall(Manager.CallData.OtherUserClientID, Manager.CallData.RoomCallID);
            Assert.True(EngineLoop.RunUntil(() => cancelled == offered));
            Assert.False(Manager.IsInCall);

            (CallScreen screen, CallManager bobCall) = Call(peer);
            Assert.Equal("busy", Status("ann"));
            screen.LeaveCall();

            Assert.True(EngineLoop.RunUntil(() => screen.closed && !bobCall.IsCallActive));
            Assert.False(Manager.IsInCall);
            Assert.True(EngineLoop.RunUntil(() => Status("ann") == "available"));
        }

        [Fact]
        public void ChatLineAndFileCrossTheCallIntact()
        {
            (CallScreen screen, CallManager bobCall) = Call(ConnectBoth());
            string line = null;
            RAFile received = null;
            bobCall.OnChatMessageReceived += text => line = text;
            bobCall.OnFileReceived += file => received = file;
            var photo = new RAFile { FileName = "photo.png", FileExtension = EFileExtension.PNG, Data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray() };

            screen.SendMsg("hello Bob");
            screen.SendFile(photo);

            Assert.True(EngineLoop.RunUntil(() => line != null && received != null));
            Assert.Equal("hello Bob", line);
            Assert.Equal((photo.FileName, photo.FileExtension), (received.FileName, received.FileExtension));
            Assert.Equal(photo.Data, received.Data);
        }

        [Fact]
        public void CallWhoseSignalingServerCannotBeReachedFails()
        {
            Manager.Init(new RemoteAssistanceConfig { signalingServerUri = "ws://127.0.0.1:1/signaling" });
            Manager.CallData.RoomCallID = "room";
            var call = new GameObject("call").AddComponent<CallManager>();
            call.OnSetupDoneWebRTC += call.SetupCall;
            call.OnStartConnectingWebRTC += call.Join;
            bool failed = false;
            call.OnFailConnection += () => failed = true;

            Assert.True(EngineLoop.RunUntil(() => failed));
            Assert.False(call.IsCallActive);
        }

        [Fact]
        public void MarkerPlacedOnAnImageIsSentWithItAndReadBack()
        {
            var ann = new Peer(config.notificationServerUri, Services.Session);
            var peer = new Peer(config.notificationServerUri, bob);
            RectTransform Image(float width, float height)
            {
                var image = new GameObject("image", typeof(RectTransform)).AddComponent<RawImage>().rectTransform;
                image.sizeDelta = new Vector2(width, height);
                return image;
            }
            var editor = new GameObject("editor").AddComponent<ImageEditorManager>();
            editor.image = Image(800, 600);
            editor.SelectMarkerType(Resources.Load<GameObject>("Markers/Sticker"));
            var sticker = editor.image.GetComponentInChildren<Sticker>();
            sticker.SetPosition(new Vector2(0.25f, -0.1f), new Vector2(800, 600));
            sticker.SetRotation(30);
            sticker.SetColor(Color.red);
            var viewer = new GameObject("viewer").AddComponent<MarkerViewer>();
            viewer.imageHolder = Image(400, 300).gameObject;
            NotificationSendFile sent = null;
            peer.server.OnGetSendFileWithMarkers += file => { sent = file; viewer.ReceiveData(file.extension, file.file, file.markers); };

            ann.server.SendFile(ann.id, peer.id, "PNG", new byte[] { 1, 2, 3 }, "{\"markers\":[" + sticker.DataToJSON() + "]}");

            Assert.True(EngineLoop.RunUntil(() => viewer.imageHolder.GetComponentInChildren<Sticker>() != null));
            var shown = viewer.imageHolder.GetComponentInChildren<Sticker>();
            Assert.Equal(new Vector2(100, -30), ((RectTransform)shown.transform).anchoredPosition);
            Assert.Equal(30, shown.transform.localEulerAngles.z, 3);
            Assert.Equal(Color.red, shown.stickerImages[0].color);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(data, "files", Services.companyName, Services.productID, sent.file)));
        }

        [Fact]
        public void FailedWebSocketConnectionIsReported()
        {
            string error = null;
            RemoteAssistanceManager.OnFailConnectToWebSocket += text => error = text;
            Manager.Init(new RemoteAssistanceConfig { notificationServerUri = config.notificationServerUri + "/nothing-here" });

            Manager.Connect();

            Assert.True(EngineLoop.RunUntil(() => error != null));
            Assert.Equal("RA_CONNECTION_FAILED", error);
        }
    }
}
