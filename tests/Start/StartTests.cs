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

        void StopServer() => Stop(server);

        static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>A new start of the program, as a new process after the user quit the last run: settings are read
        /// again from their files.</summary>
        static void StartProgram()
        {
            EngineLoop.Quit();
            ForgetSettings();
            Program.Start(Program.FirstScene);
        }

        /// <summary>A start after a run that did not quit; a second later, as the log files are named to the second.</summary>
        static void StartAfterACrash()
        {
            EngineLoop.RunFor(1);
            EngineLoop.Reset();
            StartProgram();
            Until(() => Message == "The last run of the application ended unexpectedly or had errors. Send its log to the developers?");
        }

        static string[] LogFiles(string pattern) => Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Log"), pattern).Select(Path.GetFileName).ToArray();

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
            Assert.Equal("End user licence agreement", GameObject.Find("Title").GetComponent<TMPro.TMP_Text>().text);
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
        public void OfflineAWrongPasswordForTheSavedUserIsRefused()
        {
            FirstLogin();
            StopServer();
            StartProgram();
            Click("Close");
            Until(() => Shown("LoginForm") && !PopupManager.AnyPopupIsOpen());
            LogIn("wrong");
            Until(() => Message == "Server error (404) Wrong username or password.");
            Assert.False(UserManager.instance.loggedUser.IsPopulated());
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
            EngineLoop.Frame(); // the panel starts
            Type("RaIceServerUrl", "stun.local:3478"); // then cancelled
            Click("CloseConfig");
            Click("SettingsButton");
            Click("ServerConfigButton");
            Type("RaUrl", "http://127.0.0.1:9/ra");
            Click("Apply");
            Until(() => Message == "The configuration has changed: log in again.");
            Assert.Contains("\"raUrl\": \"http://127.0.0.1:9/ra\"", File.ReadAllText(Path.Combine(AppFolder, "config.txt")));
            Assert.DoesNotContain("stun.local", File.ReadAllText(Path.Combine(AppFolder, "config.txt")));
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

        string ServerFile(string path) => Path.Combine(WorkDir, "server", path);

        /// <summary>A run that ended without quitting, then the next start, which offers its log; the user says yes and
        /// gives the company name.</summary>
        void SendTheCrashLogAs(string client)
        {
            StartProgram();
            PassFirstStart();
            StartAfterACrash();
            Click("Yes");
            Type("PopupInput", client);
            Click("Ok");
        }

        static string[] LogsToSend => JsonUtility.FromJson<LogList>(PlayerPrefs.GetString(LoggerTool.LOGGER_LIST_TO_SEND_SERVER_SAVEKEY)).Filenames;

        [Serializable] class LogList { public string[] Filenames; }

        [Fact]
        public void TheLogOfARunThatDidNotQuitIsSentAfterAsking()
        {
            SendTheCrashLogAs("Demo");
            Until(() => Message == "The log has been sent.");
            string crashLog = Assert.Single(LogFiles("CrashLog_*.log"));
            Assert.True(File.Exists(ServerFile("logs/Demo/" + crashLog)));
            Assert.Empty(LogsToSend);
        }

        [Fact]
        public void EachRunThatDidNotQuitKeepsItsOwnCrashLogAndTheNextStartGoesOn()
        {
            StartProgram();
            PassFirstStart();
            StartAfterACrash();
            Click("No");
            StartAfterACrash();
            Click("No");
            Until(() => Shown("LoginForm") && !PopupManager.AnyPopupIsOpen());
            Assert.Equal(2, LogFiles("CrashLog_*.log").Length);
            Assert.Empty(LogsToSend);
        }

        [Fact]
        public void AFailedCrashLogUploadKeepsTheLogToSend()
        {
            SendTheCrashLogAs("Nobody");
            Until(() => Message?.StartsWith("The log could not be sent: ") == true);
            Assert.Equal(LogFiles("CrashLog_*.log"), LogsToSend);
        }

        [Fact]
        public void TheSettingsLogListShowsALogByItsTimeAndSendsItUnderTheCompanyGiven()
        {
            StartProgram();
            PassFirstStart();
            Click("SettingsButton");
            Click("LogListButton");
            Until(() => Shown("LogName"));
            DateTime shown = DateTime.ParseExact(GameObject.Find("LogName").GetComponent<TMPro.TMP_Text>().text, "dd/MM/yyyy HH:mm", null);
            Assert.InRange(DateTime.Now - shown, TimeSpan.Zero, TimeSpan.FromMinutes(2));
            Click("SendLog");
            Type("PopupInput", "Demo");
            Click("Ok");
            Until(() => Message == "The log has been sent.");
            Assert.True(File.Exists(ServerFile("logs/Demo/" + Assert.Single(LogFiles("*.log")))));
        }

        /// <summary>The server offers version 2.0.0, whose installer is a file of its store.</summary>
        void OfferANewVersion()
        {
            File.WriteAllText(ServerFile("version.json"), "{\"dalvatro\":{\"API_version\":\"2.4.4\",\"version\":\"2.0.0\",\"win_link\":\"installers/setup.exe\",\"mandatory\":\"n\"}}");
            Directory.CreateDirectory(ServerFile("installers"));
            File.WriteAllText(ServerFile("installers/setup.exe"), "installer");
            StartProgram();
            Until(() => Message == "Version 2.0.0 is available (you have 1.0.0). Download it now?");
        }

        [Fact]
        public void ANewerVersionIsOfferedAndNoGoesOnWhenNotMandatory()
        {
            OfferANewVersion();
            Click("No");
            Until(() => Shown("Eula"));
            Assert.False(Application.quitRequested);
        }

        [Fact]
        public void YesDownloadsTheNewVersionOpensItAndQuits()
        {
            OfferANewVersion();
            Click("Yes");
            Until(() => Application.quitRequested);
            string installer = Application.lastOpenedURL.Substring("file://".Length);
            Assert.StartsWith(Application.temporaryCachePath, installer);
            Assert.Equal("installer", File.ReadAllText(installer));
        }

        [Fact]
        public void AfterLoginTheSkinOfTheUsersCustomerIsChosen()
        {
            StartProgram();
            var skins = (System.Collections.Generic.List<SelectCustomUI.UISkinSettings>)typeof(SelectCustomUI)
                .GetField("customSkins", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(UnityEngine.Object.FindObjectOfType<SelectCustomUI>());
            skins.Add(new SelectCustomUI.UISkinSettings { customerName = "Dem", skinJson = new TextAsset("{\"list\":[{\"skinName\":\"DemoSkin\"}]}") });
            PassFirstStart();
            Assert.Equal("Default", Dorlenia.UI.UISkinSettings.instance.skinName);
            LogIn("demo");
            Until(() => InScene("Home"));
            Assert.Equal(("Dem", "DemoSkin"), (Dorlenia.UI.UISkinSettings.instance.skinName, Dorlenia.UI.UISkinSettings.instance.skinAttributeSet[0].skinName));
        }
    }
}
