using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;
using Zallevel.Unity;
using Zallevel.Unity.Audio;
using Zallevel.Unity.Audio.Stt;
using Zallevel.Unity.Audio.Vosk;
using Zallevel.Unity.Chat;

namespace Tests.Zallevel
{
    public class ZallevelTests : EngineTest
    {
        readonly WebApplication server;

        /// <summary>
        /// Each test gets its own server, and Dispose stops it before the base teardown.
        /// </summary>
        public ZallevelTests() { server = StandInServer.Server.Start(Path.Combine(WorkDir, "server"), 0); }

        public override void Dispose()
        {
            Stop(server);
            base.Dispose();
        }

        /// <summary>A bot as AbstractAiHelper sets one up: fields first, then the object is activated.</summary>
        T Add<T>(GameObject go, System.Action<T> set) where T : Component
        {
            // While the object is inactive, Awake and OnEnable wait until activation, so they see
            // the fields that set just wrote.
            go.SetActive(false);
            T component = go.AddComponent<T>();
            set(component);
            go.SetActive(true);
            return component;
        }

        ZallevelMessaging Bot(string botId, bool history = false) => Add<ZallevelMessaging>(new GameObject(botId), m =>
        {
            m.ApiUrl = StandInServer.Server.BaseUrl(server);
            m.BotId = botId;
            m.UserId = "tester";
            m.UseHistory = history;
        });

        /// <summary>
        /// The handler is attached before send so a fast reply isn't missed, and detached after so
        /// later calls don't overwrite it. With no send, this waits for a message the bot sends
        /// unprompted, such as the welcome.
        /// </summary>
        static List<Message> Next(ZallevelMessaging bot, System.Action send = null)
        {
            List<Message> got = null;
            System.Action<ZallevelMessaging, List<Message>> handler = (_, messages) => got = messages;
            bot.OnReceiveMessages += handler;
            send?.Invoke();
            Assert.True(EngineLoop.RunUntil(() => got != null));
            bot.OnReceiveMessages -= handler;
            return got;
        }

        [Fact]
        public void ChatGreetsAnswersAsRichTextWithVisemesFollowsSuggestionsAndKeepsHistory()
        {
            ZallevelMessaging bot = Bot("demo");
            Message welcome = Assert.Single(Next(bot));
            Assert.Equal("Hi, I am <b>Demo</b>.", ZallevelHtmlConverter.ConvertoToTextMesh(welcome.Html));
            Assert.Equal(new[] { "How do I switch on the pump?", "Where is the manual?" }, welcome.Suggestions.Select(s => s.OptionText));

            Message answer = Assert.Single(Next(bot, () => bot.Conversate("how can I switch the pump on", false)));
            Assert.Equal("Press the <color=#008000>green button</color>.<br>Then wait for the <b>beep</b>.", ZallevelHtmlConverter.ConvertoToTextMesh(answer.Html));
            // Channels are rounded and capped at 255: 128.5 gives 80 and 300 gives FF. hsl(120,
            // 100%, 25%) is #008000.
            Assert.Equal("<color=#0080FF>go</color> <color=#008000>on</color>",
                ZallevelHtmlConverter.ConvertoToTextMesh("<span style=\"color: rgb(0, 128.5, 300)\">go</span> <span style=\"color: hsl(120, 100.0%, 25.0%)\">on</span>"));
            // A "sil" viseme marks the pause between words.
            Assert.Equal(new[] { "p", "r", "e", "s", "sil", "t" }, answer.LipSync.TimeStamps.Take(6).Select(t => t.Viseme));
            Assert.Equal(0.4, answer.LipSync.TimeStamps[3].Stop, 3);

            Message manual = Assert.Single(Next(bot, () => bot.Conversate(Assert.Single(answer.Suggestions))));
            Assert.Equal("Open the <color=\"blue\">manual</color> in the <i>documents</i> page.", ZallevelHtmlConverter.ConvertoToTextMesh(manual.Html));

            List<Message> history = null;
            // A fresh bot with history receives the earlier exchange, and the user's own messages
            // come newest first.
            Bot("demo", true).OnReceiveHistoryMessages += (_, messages) => history = messages;
            Assert.True(EngineLoop.RunUntil(() => history != null));
            Assert.Equal(new[] { "Where is the manual?", "how can I switch the pump on" }, history.Where(m => m.MySelf).Select(m => m.Text));
        }

        [Fact]
        public void UnknownBotLogsTheFailedStartAndAnswersWithTheErrorMessage()
        {
            var errors = new List<LogEntity>();
            // The lock guards against log events arriving off the test thread. Only errors are
            // collected.
            System.Action<LogEntity> onLog = e => { if (e.Level == LogLevel.Error) lock (errors) errors.Add(e); };
            ZallevelLogger.OnReceiveLog += onLog;
            // The logger event is static, so the handler is always detached to keep it from other
            // tests.
            try
            {
                ZallevelMessaging bot = Bot("nobody");
                Assert.True(EngineLoop.RunUntil(() => errors.Count > 0));
                Message reply = Assert.Single(Next(bot, () => bot.Conversate("hello", false)));
                // An unknown bot answers with the error code "botError" and a fixed text.
                Assert.Equal(("botError", "Si è verificato un errore, riprovare più tardi"), (reply.TTSCode, reply.Text));
                Assert.Null(ZallevelMessaging.GetBotInfo(bot.ApiUrl, "nobody"));
            }
            finally { ZallevelLogger.OnReceiveLog -= onLog; }
        }

        [Fact]
        public void PlayerPlaysTheAnswerWhileItsVisemeTimelineAdvances()
        {
            ZallevelMessaging bot = Bot("demo");
            List<Message> welcome = Next(bot);
            var go = new GameObject("avatar");
            ZallevelAudioPlayer player = go.AddComponent<ZallevelAudioPlayer>();
            player.audioSource = go.AddComponent<AudioSource>();
            Message playing = null;
            bool stopped = false;
            player.OnPlayMessage += (_, message) => playing = message;
            player.OnPlayStop += () => stopped = true;

            // Steps through the timeline while the source plays, as the avatar's lip animation does.
            var seen = new List<string>();
            // Time is counted only while the source plays, using unscaled time.
            float playTime = 0;
            player.StartPlay(bot, welcome);
            Assert.True(EngineLoop.RunUntil(() =>
            {
                if (player.audioSource.isPlaying)
                {
                    playTime += Time.unscaledDeltaTime;
                    // The current viseme is the first one whose stop time is still ahead.
                    string viseme = playing.LipSync.TimeStamps.FirstOrDefault(t => playTime < t.Stop)?.Viseme;
                    if (viseme != null && seen.LastOrDefault() != viseme) seen.Add(viseme);
                }
                return stopped;
            }));

            List<Message.LipSyncTimeStampData> timeline = welcome[0].LipSync.TimeStamps;
            Assert.Same(welcome[0], playing);
            // Short visemes can fall between frames, so only more than half of them are required.
            Assert.True(seen.Count > timeline.Count / 2, string.Join(" ", seen));
            Assert.Equal((timeline[0].Viseme, timeline.Last().Viseme), (seen[0], seen.Last()));
            Assert.InRange(playTime, timeline.Last().Stop - 0.1, timeline.Last().Stop + 1);
            Assert.False(player.IsPlaying);
        }

        [Fact]
        public void WakeWordListenerUnpacksItsModelStartsOnTheMicrophoneAndStopsAndDictationUsesTheModel()
        {
            // An archive holding only a config entry is enough for the listener to unpack into
            // persistent data.
            using (ZipArchive zip = ZipFile.Open(Path.Combine(Application.streamingAssetsPath, "models.zip"), ZipArchiveMode.Create))
                zip.CreateEntry("models/it/conf/model.conf");
            var go = new GameObject("listener");
            ZallevelVoiceProcessor microphone = go.AddComponent<ZallevelVoiceProcessor>();
            // With downloads off, only the bundled archive is used.
            ZallevelWakeWord wakeWord = Add<ZallevelWakeWord>(go, w => { w.VoiceProcessor = microphone; w.DownloadModels = false; });
            ZallevelSpeechToText dictation = Add<ZallevelSpeechToText>(go, s => s.VoiceProcessor = microphone);
            var statuses = new List<string>();
            int frames = 0;
            bool listening = false, dictating = false;
            dictation.OnRecognitionStart += () => dictating = true;
            dictation.OnRecognitionStop += () => dictating = false;
            wakeWord.OnStatusUpdated += statuses.Add;
            wakeWord.OnRecognitionStart += () => listening = true;
            wakeWord.OnRecognitionStop += () => listening = false;
            microphone.OnFrameCaptured += samples => frames++;

            EngineLoop.Frame();
            microphone.StartRecording();
            wakeWord.ToggleRecording();
            // More than ten captured frames show the microphone is really feeding the listener.
            Assert.True(EngineLoop.RunUntil(() => listening && frames > 10));
            Assert.Contains("Initialized", statuses);
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "models/it/conf/model.conf")));

            // Dictation shares the same microphone while the wake word is listening.
            dictation.ToggleRecording();
            Assert.True(dictating);
            dictation.ToggleRecording();
            wakeWord.StopRecording();
            microphone.StopRecording();
            Assert.False(listening || dictating || microphone.IsRecording);
        }
    }
}
