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
            ProcedureManager player = OpenPlayer(out _);

            Assert.True(EngineLoop.RunUntil(() => player.engine.isReady, 30));
            Assert.Equal("Check", player.anim.name);
            ModelsManager models = ManagersHUB.instance.modelsMan;
            Assert.Equal(new long[] { 0, 5 }, models.naveAttiva.Select(m => m.positionIndex).OrderBy(i => i));
            GameObject pump = models.naveAttiva.Single(m => m.positionIndex == 0).gameObject;
            Assert.Equal(3, pump.GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
            Assert.Equal("Paint", pump.GetComponentInChildren<MeshRenderer>().sharedMaterial.name);
            Image3D image = Assert.Single(MultimediaManager.instance.multimedia3DList.OfType<Image3D>());
            Assert.True(EngineLoop.RunUntil(() => image.GetComponentInChildren<UnityEngine.UI.Image>(true).sprite != null, 10));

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
