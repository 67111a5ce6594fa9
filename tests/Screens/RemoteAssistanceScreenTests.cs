using System;
using System.IO;
using System.Threading.Tasks;
using Byn.Awrtc;
using Dorlenia.Services;
using Host;
using Microsoft.AspNetCore.Builder;
using RemoteAssistance;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Screens
{
    /// <summary>
    /// Ann, an operator, runs the program from its start against stubs/Server and acts on its screens. Bob, an assistant
    /// on another machine, is played with the project's classes: his session, notification server connection and call.
    /// </summary>
    public class RemoteAssistanceScreenTests : EngineTest
    {
        readonly WebApplication server;
        readonly string url;

        public RemoteAssistanceScreenTests()
        {
            // The shipped data is copied under the work folder so the server writes to a copy. The
            // relative path keeps each file's subfolder.
            string data = Path.Combine(WorkDir, "server"), shipped = Path.Combine(AppContext.BaseDirectory, "data");
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(data, Path.GetRelativePath(shipped, file))));
                File.Copy(file, Path.Combine(data, Path.GetRelativePath(shipped, file)));
            }
            // The URL is read back from the started server, since it is started on port 0.
            server = StandInServer.Server.Start(data, 0);
            url = StandInServer.Server.BaseUrl(server);
            // The program reads its settings from this fixed folder at start, so every test
            // rewrites config.txt there.
            Directory.CreateDirectory("C:/DorleniaData/3DFrame");
            File.WriteAllText("C:/DorleniaData/3DFrame/config.txt",
                $"{{\"serverRoot\":\"{url}/\",\"webPageHome\":\"{url}/\",\"raUrl\":\"{url}\",\"ra_ws_url\":\"{url.Replace("http", "ws")}/notifications\",\"ra_signaling_url\":\"{url.Replace("http", "ws")}/signaling\"}}");
        }

        public override void Dispose()
        {
            EngineLoop.Quit();
            Stop(server);
            base.Dispose();
        }

        static DorleniaServicesManager Services => ServicesManager.Instance.dorleniaSettings;
        static void Until(Func<bool> condition) => Assert.True(EngineLoop.RunUntil(condition, 20));
        static void Click(string name) { Until(() => GameObject.Find(name) != null); UserInput.Click(GameObject.Find(name)); }
        static void Type(string name, string text) { Until(() => GameObject.Find(name) != null); UserInput.Type(GameObject.Find(name), text); }

        /// <summary>Sends as another user: the request takes the session when it is sent.</summary>
        static void As(UserSession user, Action send)
        {
            // SetValue reaches the setter even where it is not public. The previous session is put
            // back once send returns.
            var session = typeof(DorleniaServicesManager).GetProperty(nameof(DorleniaServicesManager.Session));
            UserSession own = Services.Session;
            session.SetValue(Services, user);
            send();
            session.SetValue(Services, own);
        }

        [Fact]
        public void TheOperatorChoosesTheConnectedAssistantCallsHimSharesHerScreenAndLogsOutFromTheScreens()
        {
            Program.Start(Program.FirstScene);
            Until(() => GameObject.Find("Eula") != null);
            UserInput.Scroll(GameObject.Find("EulaText"));
            Click("Accept");
            Click("Ok");
            // This must be set before Bob's login, which is sent to this URL.
            Services.microservicesStrategyURL = url;
            // Bob logs in through the same services as Ann. Ann's later login replaces the current
            // session, and As puts Bob's back for his own requests.
            var bobLogin = new Login("demo_assistant", "demo");
            bobLogin.Send();
            Until(() => bobLogin.isCompleted);
            Type("Username", "demo_user");
            Type("Password", "demo");
            Click("LoginButton");

            // Bob connects, posts himself available and accepts a call by joining its room.
            var bob = new NotificationServer();
            string bobId = null;
            PostRAUser post = null;
            // Every handler is attached before Connect, so no event is lost. bobId from the info
            // is needed later when Bob joins the notification.
            bob.OnOpen += () => bob.GetInfo();
            bob.OnGetInfo += info => { post = new PostRAUser(bobId = info.clientID, EStatus.available); As(bobLogin.Session, post.Send); };
            string caller = null;
            bob.OnReceiveCall += call => { caller = call.from_clientID; bob.JoinCallRoom(call.callId); };
            bob.OnGetJoinedRoomID += room => bob.JoinNotification(room.callId, bobId, caller);
            // As restores whatever session is current. Waiting for Ann's session makes hers the
            // one restored after Bob's post.
            Until(() => GameObject.Find("RemoteAssistance") != null && Services.Session != null);
            bob.Connect(url.Replace("http", "ws") + "/notifications");
            Until(() => post != null && post.isCompleted);

            Click("RemoteAssistance");
            Until(() => GameObject.Find("Assistant(Clone)")?.GetComponentInChildren<TMP_Text>().text == "demo_assistant");
            Click("Assistant(Clone)");
            Until(() => GameObject.Find("Call") != null && GameObject.Find("SelectAssistant") == null);
            // Bob's call sets up and then joins as each stage of the WebRTC start is reported.
            var bobCall = new GameObject("bob's call").AddComponent<CallManager>();
            bobCall.OnSetupDoneWebRTC += bobCall.SetupCall;
            bobCall.OnStartConnectingWebRTC += bobCall.Join;
            Until(() => bobCall.IsCallActive && GameObject.Find(Dalvatro.RemoteAssistanceCallUI.RA_POPUP_GUID) == null);
            Assert.Equal("demo_assistant", GameObject.Find("OtherUserName").GetComponent<TMP_Text>().text);

            // Ann shares her screen: her call takes the virtual camera until she stops, and Bob is told both times.
            string shared = null;
            // The handler is attached before the click, so the start notice is not missed.
            bob.OnGetScreenshare += screenshare => shared = screenshare.status;
            // The same MediaConfig is read after each step, so the call must change it in place.
            MediaConfig media = GameObject.Find("Call").GetComponent<CallManager>().MediaConfigInUse;
            string camera = media.VideoDeviceName;
            Click("StartScreenShare");
            Until(() => shared == "start");
            Assert.Equal("Screenshare virtual camera", media.VideoDeviceName);
            Click("StopScreenShare");
            Until(() => shared == "stop");
            Assert.Equal(camera, media.VideoDeviceName);

            Click("LeaveCall");
            Until(() => !bobCall.IsCallActive && GameObject.Find("Call") == null);
            Assert.False(RemoteAssistanceManager.instance.IsInCall);
            Assert.NotNull(GameObject.Find("Home"));

            // A logout from home with the selection open shuts remote assistance down with the session.
            Click("RemoteAssistance");
            Until(() => GameObject.Find("SelectAssistant") != null);
            Click("Logout");
            Click("Yes");
            Until(() => GameObject.Find("Message")?.GetComponent<TMP_Text>().text == "You are logged out.");
            Click("Ok");
            Until(() => GameObject.Find("LoginForm") != null);
            Assert.True(GameObject.Find("SelectAssistant") == null && Services.Session == null);
        }
    }
}
