using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using FrameS.Analytics;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zallevel.Unity.Chat;

namespace Tests.Content
{
    /// <summary>Catalogue sync, procedure scene load and analytics.</summary>
    public class ContentTests : ContentTest
    {
        [Fact]
        public void CatalogueSyncListsTheScenesModelsAndDeletesStaleLocalFiles()
        {
            PublishScene();
            string staleSceneFile = Local("scenes/Pump/old.txt", "gone"), staleBundle = Local("assetbundle/stale.zip", "gone");

            var errors = new List<string>();
            var sync = new GameObject("Sync").AddComponent<DefaultDownloaderConfiguration>().CreateModelsSyncCoroutine(errors);
            Assert.True(Run(sync).success, sync.errorMsg);

            ModelData model = Assert.Single(sync.GetContent());
            Assert.Equal("pump", model.displayName);
            ProcedureInfo procedure = Assert.Single(model.procedureInfos);
            Assert.Equal(("Pump", "Check", "photo.png"), (procedure.sceneName, procedure.displayName, Assert.Single(procedure.used2DMedias)));
            Assert.True(File.Exists(procedure.localFilePath) && File.Exists(Local("assetbundle/pump.png")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "scenes/Pump/configuration.json")), File.ReadAllBytes(Local("scenes/Pump/configuration.json")));
            Assert.False(File.Exists(staleSceneFile) || File.Exists(staleBundle));
            Assert.Empty(errors);
        }

        /// <summary>Syncs the catalogue and selects its procedure, as the home screen does, then opens the 3D player,
        /// whose procedure manager loads it.</summary>
        ProcedureManager OpenPlayer(out ProcedureInfo procedure)
        {
            var sync = Run(new GameObject("Sync").AddComponent<DefaultDownloaderConfiguration>().CreateModelsSyncCoroutine(new List<string>()));
            StatusHolder.instance.selectedModel = sync.GetContent()[0];
            StatusHolder.instance.selectedProcedure = procedure = StatusHolder.instance.selectedModel.procedureInfos[0];
            SceneManager.LoadScene(Player3DScene.Name);
            EngineLoop.Frame();
            return ProcedureManager.instance;
        }

        [Fact]
        public void ProcedureLoadBuildsTheModelTextAndSlideImageThenTearsThemDown()
        {
            PublishScene();
            string image2D = Local("shared/photo.png", new string('x', 5000)); // an older, longer copy
            ProcedureManager player = OpenPlayer(out _);

            Assert.True(EngineLoop.RunUntil(() => player.engine.isReady, 30));
            Assert.Equal("Check", player.anim.name);
            ModelsManager models = ManagersHUB.instance.modelsMan;
            Assert.Equal(new long[] { 0, 5 }, models.naveAttiva.Select(m => m.positionIndex).OrderBy(i => i));
            GameObject pump = models.naveAttiva.Single(m => m.positionIndex == 0).gameObject;
            Assert.Equal(3, pump.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
            Assert.Equal("Paint", pump.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Assert.Equal(LayerMask.NameToLayer(ModelsManager.MODELS_LAYER), pump.GetComponentInChildren<MeshRenderer>().gameObject.layer);
            Image3D image = Assert.Single(MultimediaManager.instance.multimedia3DList.OfType<Image3D>());
            Assert.True(EngineLoop.RunUntil(() => image.GetComponentInChildren<UnityEngine.UI.Image>(true).sprite != null, 10));
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "shared/photo.png")), Dorlenia.HTTP.FileHeaderEncrypter.DecryptDataHeader(File.ReadAllBytes(image2D)));

            player.playerBridge.FreeProcedureAssets();
            EngineLoop.Frame();
            Assert.Empty(models.naveAttiva);
            Assert.True(pump == null && image == null);
        }

        [Fact]
        public void ProcedureLoadFailsWhenTheModelIsMissingFromTheBundleListing()
        {
            PublishScene();
            File.Delete(Path.Combine(data, "assetbundles/pump.zip"));
            ProcedureManager player = OpenPlayer(out _);

            Assert.True(EngineLoop.RunUntil(() => PopupManager.mainPopup.IsOpen() && PopupManager.mainPopup.GetComponent<PopupInstanceTMPro>().text.text == TextManager.Translate("OPEN_SCENE_ERROR"), 30));
            Assert.False(player.engine.isReady);
            Assert.Empty(ManagersHUB.instance.modelsMan.naveAttiva);
        }

        [Fact]
        public void SceneFilesSavedAreWrittenLocallyUploadedAsUtf16AndFetchedBack()
        {
            PublishScene();
            ProcedureManager player = OpenPlayer(out ProcedureInfo procedure);
            Assert.True(EngineLoop.RunUntil(() => player.engine.isReady, 30));
            ConfigurationManager.instance.configuration.SaveLocalStatus("modeltree0.txt", "àè tree");

            Assert.True(Run(new PartialSaveSceneCoroutine()).success);
            Assert.Equal("àè tree", File.ReadAllText(Local("scenes/Pump/modeltree0.txt")));
            Assert.Equal("àè tree", System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(data, "scenes/Pump/modeltree0.txt"))));
            File.Delete(Local("scenes/Pump/modeltree0.txt"));
            var files = Run(new AllSceneFilesDownloader(Run(new FileInfoListDownloader(Configuration.instance.loadSceneUrl)), "Pump", procedure.procedureFileName));
            Assert.Equal("àè tree", files.GetContent()["modeltree0.txt"].GetContent());
        }

        [Fact]
        public void SceneConfigurationsOfOlderVersionsAreMigrated()
        {
            ConfigFile v0 = ConfigFile.Deserialize("{\"idVersion\":123,\"sceneName\":\"S\",\"objects\":[\"pump-a.fbx\"],\"objectsPosition\":[{\"x\":1.0,\"y\":2.0,\"z\":3.0}]}");
            Assert.Equal((3, "123", "pump_a.prefab", new Vector3(1, 2, 3)), (v0.version, v0.idVersion, v0.models[0].modelName, v0.models[0].position));
            ConfigFile v2 = ConfigFile.Deserialize("{\"version\":2,\"sceneName\":\"S\",\"models\":[{\"id\":3,\"modelName\":\"pump.zip\",\"procedureNames\":[\"proc_a\",\"proc_b.xml\"]}],\"orphanProcedures\":[\"proc_c\"]}");
            Assert.Equal(new[] { "proc_a.json", "proc_b.xml", "proc_c.json" }, v2.models[0].procedureNames.Concat(v2.orphanProcedures));
        }

        /// <summary>Loads the procedure, whose pump's glTF holds an avatar's rig (body postures, a mouth clip per viseme), and adds the
        /// bot to it as the slide's assistant, saved to the slide's file and spawned from it as the procedure load does.</summary>
        AbstractAiHelper Assistant(string botId, out Animation rig)
        {
            PublishScene();
            ProcedureManager player = OpenPlayer(out _);
            Assert.True(EngineLoop.RunUntil(() => player.engine.isReady, 30));
            rig = ManagersHUB.instance.modelsMan.FindNaveById(0).gameObject.GetComponent<Animation>();
            AiManager assistants = ManagersHUB.instance.aiManager;
            assistants.AddAiToModel(0, botId);
            assistants.SaveSlideData(0);
            assistants.DestroyAllAssistants();
            assistants.LoadSlideData(0);
            return assistants.GetAssistant(0);
        }

        static IEnumerable<string> Changes(IEnumerable<string> names) => names.Where((n, i) => i == 0 || n != names.ElementAt(i - 1));

        [Fact]
        public void AnAssistantAddedToTheModelAnswersInItsPanelWhileItsLipsFollowTheVisemesAndItsMicrophoneDictates()
        {
            AbstractAiHelper helper = Assistant("demo", out Animation rig);
            var panel = (AIPopup)null;
            Assert.True(EngineLoop.RunUntil(() => (panel = helper.aiCanvas as AIPopup)?.chatMessages.Count == 1 && !helper.StillWaitingAnswerCompletion(), 10));
            Message answer = null;
            helper.audioPlayer.OnPlayMessage += (_, message) => answer = message;
            Host.UserInput.Type(GameObject.Find("ChatInput"), "how can I switch the pump on");
            Host.UserInput.Click(GameObject.Find("Send"));

            var lips = new List<string>();
            Assert.True(EngineLoop.RunUntil(() =>
            {
                if (answer != null) lips.Add(rig.Cast<AnimationState>().FirstOrDefault(s => s.layer == 3 && s.enabled)?.name);
                return answer != null && !helper.StillWaitingAnswerCompletion();
            }, 10));
            Assert.Equal(("how can I switch the pump on", "Press the <color=#008000>green button</color>.<br>Then wait for the <b>beep</b>."),
                (panel.chatMessages[1].message, panel.chatMessages[2].message));
            // The first timestamp only ends the silence before the second; at the end the mouth closes.
            var visemes = Changes(answer.LipSync.TimeStamps.Skip(1).Select(t => "lip_" + t.Viseme)).ToList();
            List<string> seen = Changes(lips.Where(l => l != null)).SkipWhile(l => l == "lip_sil").ToList();
            Assert.Equal(visemes.Take(10), seen.Take(10));
            Assert.Equal("lip_sil", seen.Last());

            // Dictation, with a speech model in place, starts and stops from the microphone's buttons.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "models", "it"));
            Host.UserInput.Click(GameObject.Find("MicIdle"));
            Assert.True(GameObject.Find("MicIdle") == null && GameObject.Find("MicSelected") != null);
            Host.UserInput.Click(GameObject.Find("MicSelected"));
            Assert.True(GameObject.Find("MicIdle") != null && GameObject.Find("MicSelected") == null);

            ManagersHUB.instance.aiManager.RemoveAiFromModel(0);
            EngineLoop.Frame();
            Assert.True(helper == null && panel == null);
        }

        [Fact]
        public void AnInvalidBotIdIsReportedAndItsAssistantHidden()
        {
            AbstractAiHelper helper = Assistant("nobody", out _);
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Message")?.GetComponent<TMPro.TMP_Text>().text == "The assistant's bot id is not valid.", 10));
            Assert.False(helper.gameObject.activeSelf);
        }

        /// <summary>A procedure opened, half done and closed, as the player reports it.</summary>
        static void PlayProcedure()
        {
            var anim = new DorleniaAnimation { name = "Check" };
            AnalyticsManager.instance.ProcedureOpen("Pump", anim, 1, 0f);
            AnalyticsManager.instance.ProcedureProgress("Pump", anim, 1, true, 0.5f);
            AnalyticsManager.instance.ProcedureClose("Pump", anim, 1, 1f);
        }

        JsonArray SentAnalytics() => File.Exists(Path.Combine(data, "analytics.json")) ? JsonNode.Parse(File.ReadAllText(Path.Combine(data, "analytics.json"))).AsArray() : new JsonArray();

        [Fact]
        public void AnalyticsAreSentOneAtATimeInOrder()
        {
            PlayProcedure();
            Assert.True(EngineLoop.RunUntil(() => !AnalyticsManager.instance.IsSending(), 10));

            JsonArray sent = SentAnalytics();
            Assert.Equal(new[] { "procedure-opened", "procedure-progress", "procedure-closed" }, sent.Select(e => (string)e["api"]));
            Assert.Single(sent.Select(e => (string)e["session_id"]).Distinct());
            Assert.Equal(("Check", "Pump", "50", "interactive"), ((string)sent[0]["procedure_name"], (string)sent[0]["scene_name"], (string)sent[1]["completion_percentage"], (string)sent[1]["interactive"]));
        }

        [Fact]
        public void AnalyticsQueuedOfflineAreStoredThenSentAfterTheNextStart()
        {
            UserManager.instance.offlineMode = true;
            PlayProcedure();
            Assert.True(File.Exists(Local("analytics.xml")));
            Assert.Empty(SentAnalytics());

            EngineLoop.Reset();
            Run(new GameObject("Panels").AddComponent<ReadPendingData>().GetOpenIfNeededCoroutine());
            Assert.True(PendingFilesSender.IsPendingDataAvailable());
            Assert.True(Run(PendingFilesSender.GetSendPendingDataCoroutine()).success);

            Assert.Equal(new[] { "procedure-opened", "procedure-progress", "procedure-closed" }, SentAnalytics().Select(e => (string)e["api"]));
            Assert.False(File.Exists(Local("analytics.xml")));
        }
    }
}
