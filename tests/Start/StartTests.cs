using System;
using System.IO;
using System.Linq;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using Host;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program started as host/ starts it, against stubs/Server and its shipped data; the user acts through UserInput.</summary>
    public class StartTests : EngineTest
    {
        const string AppFolder = "C:/DorleniaData/3DFrame";
        readonly WebApplication server;

        public StartTests()
        {
            string data = Path.Combine(WorkDir, "server");
            CopyFolder(Path.Combine(AppContext.BaseDirectory, "data"), data);
            server = StandInServer.Server.Start(data, 0);
            string url = StandInServer.Server.BaseUrl(server);
            Directory.CreateDirectory(AppFolder);
            File.WriteAllText(Path.Combine(AppFolder, "config.txt"),
                $"{{\"serverRoot\":\"{url}/\",\"webPageHome\":\"{url}/\",\"raUrl\":\"{url}\",\"ra_ws_url\":\"ws://127.0.0.1:1\"}}");
        }

        public override void Dispose()
        {
            EngineLoop.Quit();
            StopServer();
            base.Dispose();
        }

        /// <summary>Stops the server away from the engine's main-thread context, which runs nothing while the test waits.</summary>
        void StopServer() => System.Threading.Tasks.Task.Run(() => server.StopAsync()).Wait();

        static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>A new start of the program, as a new process: settings are read again from their files.</summary>
        static void StartProgram()
        {
            EngineLoop.Reset();
            ForgetSettings();
            Program.Start(Program.FirstScene);
        }

        static void Until(Func<bool> condition) => Assert.True(EngineLoop.RunUntil(condition, 20));
        static bool Shown(string name) => GameObject.Find(name) != null;
        static void Click(string name) { Until(() => Shown(name)); UserInput.Click(GameObject.Find(name)); }
        static void Type(string name, string text) { Until(() => Shown(name)); UserInput.Type(GameObject.Find(name), text); }
        static bool InScene(string name) => SceneManager.GetActiveScene().name == name && !PopupManager.AnyPopupIsOpen();
        static string Message => GameObject.Find("Message")?.GetComponent<TMPro.TMP_Text>().text;

        /// <summary>Accepts the EULA after scrolling it to its end, then dismisses the low memory warning for good.</summary>
        static void PassFirstStart()
        {
            Until(() => Shown("Eula"));
            UserInput.Scroll(GameObject.Find("EulaText"));
            Click("Accept");
            Click("DontShowAgain");
            Click("Ok");
            Until(() => Shown("LoginForm") && !PopupManager.AnyPopupIsOpen());
        }

        static void LogIn(string password)
        {
            Type("Username", "demo_user");
            Type("Password", password);
            Click("LoginButton");
        }

        void FirstLogin()
        {
            StartProgram();
            PassFirstStart();
            LogIn("demo");
            Until(() => InScene("Home"));
        }

        [Fact]
        public void StartUpReachesTheLoginFormWithTheEulaAccepted()
        {
            StartProgram();
            PassFirstStart();
            Assert.Equal(1, PlayerPrefs.GetInt("ACCEPTED_EULA"));
            Assert.False(UserManager.instance.offlineMode);
            Assert.Equal("2.4.4", Installer.availableVersionData.API_version);
        }

        [Fact]
        public void AManualLoginReachesHomeAndSavesTheUser()
        {
            FirstLogin();
            User saved = UserManager.instance.DecryptUser();
            Assert.Equal(("demo_user", "Demo"), (saved.username, saved.customerName));
            Assert.Equal(new DateTimeOffset(2030, 12, 31, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds(), (long)saved.expireTime);
            Assert.Equal("Main menu", GameObject.Find("Title").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void TheNextStartLogsInByItself()
        {
            FirstLogin();
            StartProgram();
            Until(() => InScene("Home"));
            Assert.True(UserManager.instance.loggedUser.IsLogged());
        }

        [Fact]
        public void AWrongPasswordShowsTheErrorAndStays()
        {
            StartProgram();
            PassFirstStart();
            LogIn("wrong");
            Until(() => Message == "Wrong username or password.");
            Click("Ok");
            Assert.Equal(("Login", ""), (SceneManager.GetActiveScene().name, GameObject.Find("Password").GetComponent<TMPro.TMP_InputField>().text));
            Assert.False(UserManager.instance.DecryptUser().IsPopulated());
        }

        [Fact]
        public void WithTheServerDownTheStartEntersOfflineMode()
        {
            FirstLogin();
            StopServer();
            StartProgram();
            Until(() => Message == "No connection: the application works offline.");
            Click("Ok");
            Until(() => InScene("Home"));
            Assert.True(UserManager.instance.offlineMode);
            Assert.Equal("offline", GameObject.Find("ConnectionStatus").GetComponent<TMPro.TMP_Text>().text);
        }

        [Fact]
        public void LogoutReturnsToLoginAndForgetsTheSession()
        {
            FirstLogin();
            Click("Logout");
            Click("Yes");
            Until(() => Message == "You are logged out.");
            Click("Ok");
            Until(() => InScene("Login") && Shown("LoginForm"));
            Assert.False(UserManager.instance.DecryptUser().IsPopulated());
            Assert.Empty(server.Services.GetRequiredService<StandInServer.Store>().Sessions.Values.Where(u => u == "demo_user"));
        }

        [Fact]
        public void TheConfigEditorsApplyWritesConfigTxt()
        {
            StartProgram();
            PassFirstStart();
            Click("SettingsButton");
            Click("ServerConfigButton");
            Type("RaUrl", "http://127.0.0.1:9/ra");
            Click("Apply");
            Until(() => Message == "The configuration has changed: log in again.");
            Assert.Contains("\"raUrl\": \"http://127.0.0.1:9/ra\"", File.ReadAllText(Path.Combine(AppFolder, "config.txt")));
        }

        [Fact]
        public void DeleteCacheEmptiesTheCacheFolder()
        {
            StartProgram();
            PassFirstStart();
            File.WriteAllText(Path.Combine(AppFolder, "cached.bin"), "x");
            Click("SettingsButton");
            Click("DeleteCache");
            Click("Yes");
            Until(() => Message == "The downloaded data has been deleted.");
            Assert.Equal(new[] { "config.txt" }, Directory.GetFiles(AppFolder).Select(Path.GetFileName));
        }

        [Fact]
        public void ALanguageChangeIsApplied()
        {
            StartProgram();
            PassFirstStart();
            Click("SettingsButton");
            Until(() => GameObject.Find("Language").GetComponent<TMPro.TMP_Dropdown>().options.Count == 2);
            UserInput.Choose(GameObject.Find("Language"), "Italiano");
            Until(() => Message == "La lingua è cambiata.");
            Click("Ok");
            Until(() => InScene("Login") && Shown("LoginForm"));
            StartProgram();
            Assert.Equal("it", TextManager.instance.currentLanguage);
        }
    }
}
