using System;
using System.IO;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.GoogleTranslate;
using Dorlenia.Lib3D;
using Dorlenia.UI;
using FrameS;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Procedures
{
    /// <summary>Procedures browsed on the home scene's procedure page and played in the player scenes.</summary>
    public class ProceduresTests : Content.ContentTest
    {

        static DorleniaStep Step(int uid, string name, int next, params BaseCommand[] commands)
        {
            var step = new DorleniaStep { uid = uid, name = name, nextStepUid = next };
            step.commands.AddRange(commands);
            return step;
        }

        static T Timed<T>(T command, int uid, float start = 0f, float end = 0.4f) where T : BaseCommand
        {
            command.uid = uid;
            command.startTime = start;
            command.endTime = end;
            return command;
        }

        /// <summary>2D procedures of the model "Manuals": "Pump guide", which asks whether the pump runs (a button
        /// that branches to "Check the valve", else "Stop the pump"), "Cover guide" and the draft "Valve guide".</summary>
        void Publish2D()
        {
            var guide = new DorleniaAnimation { name = "Pump guide", description = "Daily check", procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
            guide.steps.Add(Step(0, DorleniaAnimation.BASESTEP_LABEL, 1));
            guide.steps.Add(Step(1, "Is it running?", 2, Timed(new Show2DMessageCommand { message = "Is the pump running?" }, 10),
                Timed(new Button2DCommand { text = "Yes", executionMode = InteractiveCommand.ExecutionMode.OPTIONAL }, 11, 0f, 0.2f),
                Timed(new CheckActionSetBranchCommand { destinationStep = 3, actionDoneUids = { new CheckActionSetBranchCommand.ActionWithPriority { uid = 11 } } }, 12, 0.2f),
                Timed(new DefaultBranchCommand { destinationStep = 2 }, 13, 0.2f)));
            guide.steps.Add(Step(2, "Stop the pump", -1, Timed(new Show2DMessageCommand { message = "Stop the pump" }, 20)));
            guide.steps.Add(Step(3, "Check the valve", -1, Timed(new Show2DMessageCommand { message = "Check the valve" }, 30)));
            Remote("scenes/-2d-procedures-/Manuals_guide_1.xml", guide.Serialize());
            PublishEmpty2D("Cover guide");
            PublishEmpty2D("Valve guide", true);
        }

        /// <summary>A 2D procedure of the model "Manuals" with no steps.</summary>
        void PublishEmpty2D(string name, bool draft = false)
        {
            var other = new DorleniaAnimation { name = name, description = "", draft = draft, procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
            other.steps.Add(Step(0, DorleniaAnimation.BASESTEP_LABEL, -1));
            Remote($"scenes/-2d-procedures-/Manuals_{name[0]}_1.xml", other.Serialize());
        }

        /// <summary>Home, the training menu and a model's row clicked in the model list.</summary>
        static ProcedureSelectionPage OpenProcedurePage(string model = "Manuals")
        {
            if (SceneManager.GetActiveScene().name != Host.Scenes.HomeScene.Name) SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training");
            return SelectModel(model);
        }

        /// <summary>A model's row clicked in the model list, once the list is there.</summary>
        static ProcedureSelectionPage SelectModel(string model)
        {
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            UserInput.Click(UnityEngine.Object.FindObjectsOfType<ModelButtonScript>().Single(b => b.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text == model).transform.Find("Select").gameObject);
            var page = UnityEngine.Object.FindObjectOfType<ProcedureSelectionPage>();
            Until(() => page.GetComponentsInChildren<ProcedureButton>().Length > 0);
            return page;
        }

        /// <summary>A model's procedure opened from the procedure page and loaded in its player.</summary>
        static void OpenPlayer(string model)
        {
            OpenProcedurePage(model);
            Click("Open");
            Until(() => ProcedureManager.instanceIsValid && ProcedureManager.instance.engine?.isReady == true); // the home scene's procedure manager has no engine
        }

        static void ClickButton2D()
        {
            Until(() => UnityEngine.Object.FindObjectOfType<Spawnable2DButton>()?.command != null);
            UserInput.Click(UnityEngine.Object.FindObjectOfType<Spawnable2DButton>().gameObject);
        }

        static string[] Rows(ProcedureSelectionPage page) => page.GetComponentsInChildren<ProcedureButton>().Select(b => b.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text).ToArray();

        [Fact]
        public void TheProcedurePageListsPublishedProceduresFiltersThemAndListsThemOfflineFromTheCache()
        {
            Publish2D();
            var page = OpenProcedurePage();
            Assert.Equal(new[] { "Cover guide", "Pump guide" }, Rows(page));

            UserInput.Type(page.proceduresFilterInputText.gameObject, "DAILY");
            Assert.Equal(new[] { "Pump guide" }, Rows(page));
            Assert.Equal(TextManager.Translate("PROCEDURES_FOUND", 1), Text("ProceduresFound"));
            UserInput.Type(page.proceduresFilterInputText.gameObject, "valve");
            Assert.Empty(Rows(page));
            Assert.NotNull(GameObject.Find("NoProceduresFound"));

            EngineLoop.Reset(); // the next start, offline, lists what the sync kept
            Run(new LoginRequest("ann", "secret"));
            UserManager.instance.offlineMode = true;
            Assert.Equal(new[] { "Cover guide", "Pump guide" }, Rows(OpenProcedurePage()));
        }

        [Fact]
        public void TheSyncButtonBringsTheServersNewProceduresAndShowsTheErrorsItSkipped()
        {
            Publish2D();
            OpenProcedurePage();
            PublishEmpty2D("Oil guide");
            Remote("scenes/-2d-procedures-/Manuals_broken_1.xml", "not a procedure");
            Click("Sync");
            Until(() => GameObject.Find("ErrorPopup") != null);
            UserInput.Click(GameObject.Find("ErrorPopup/Ok"));
            ProcedureSelectionPage page = SelectModel("Manuals");
            Until(() => Rows(page).SequenceEqual(new[] { "Cover guide", "Oil guide", "Pump guide" }));
        }

        /// <summary>The scene "Pump" whose procedure "Check" lifts the pump's body, scales the pump, highlights and paints
        /// the body, points an arrow at it and shows a message and an image; then hides the body, plays the pump's animation
        /// "open" (posed, then played: the later command wins), waits
        /// at hit areas, asks the assistant, points an arrow with no move at the pump and shows a video and a PDF.</summary>
        void Publish3D()
        {
            PublishScene();
            var check = new DorleniaAnimation { name = "Check" };
            check.steps.Add(Step(0, DorleniaAnimation.BASESTEP_LABEL, 1));
            check.steps.Add(Step(1, "Lift", 2,
                On(Timed(new MoveCommand { moveEnabled = true, endPos = Vector3.up }, 10, 0f, 0.3f), "1"),
                On(Timed(new ScaleCommand { startScale = 1f, endScale = 2f }, 11, 0f, 0.3f), "0"),
                On(Timed(new HighlightCommand { color = "#FF0000" }, 12), "1"),
                On(Timed(new SetMaterialCommand { endMaterial = "Default", endColor = "#00FF00" }, 13), "1"),
                On(Timed(new ArrowCommand { arrowType = ArrowCommand.ArrowType.STRAIGHT }, 14), "1"),
                On(Timed(new SetDoubleFaceCommand(), 15), "1"),
                Timed(new Show2DMessageCommand { message = "Lift the body" }, 16),
                Timed(new Show2DImageCommand { image = "photo.png" }, 17)));
            check.steps.Add(Step(2, "Hide", -1, On(Timed(new SetActiveCommand { startVisible = true, endVisible = false }, 20, 0f, 0.1f), "1"),
                On(Timed(new PlaySyncedAnimCommand { animationName = "open" }, 22), "0"), On(Timed(new PlayAnimCommand { animationName = "open" }, 21), "0"),
                On(Timed(new HitBoxCommand(), 23), "1"), On(Timed(new HitSphereCommand(), 24), "1"), On(Timed(new AIMessageCommand { message = "Done?" }, 25), "0"), On(Timed(new ArrowCommand(), 28), "0"),
                Timed(new Show2DVideoCommand { video = "clip.mp4" }, 26), Timed(new Show2DPdfCommand { pdf = "manual.pdf" }, 27)));
            Remote("scenes/Pump/proc_check.xml", check.Serialize());
            Remote("shared/clip.mp4", Convert.FromHexString("000000246D6F6F760000001C6D766864000000000000000000000000000003E8000001F4"));
            Remote("shared/manual.pdf", "%PDF-1.4");
        }

        static T On<T>(T command, string mesh) where T : BaseCommand
        {
            command.SetObjectID("0", mesh);
            return command;
        }

        [Fact]
        public void A3DProcedurePlaysItsCommandsOnTheModel()
        {
            Publish3D();
            OpenPlayer("pump");
            GameObject pump = ManagersHUB.instance.modelsMan.naveAttiva.Single(m => m.positionIndex == 0).gameObject;
            GameObject body = pump.GetComponentInChildren<MeshRenderer>().gameObject;
            Click("Play");
            Until(() => GameObject.Find("Arrow_14") != null && body.HasOverlayColor() && Text("bottomText") == "Lift the body");
            Until(() => !ProcedureManager.instance.engine.isPlaying);
            Assert.Equal((Vector3.up, 2 * Vector3.one, Color.green), (body.transform.localPosition, pump.transform.localScale, body.GetComponent<MeshRenderer>().sharedMaterial.color));
            Assert.NotNull(body.GetComponent<DoubleFaceMesh>());
            Assert.Equal("photo.png", GameObject.Find("StepImage/Image").GetComponent<UnityEngine.UI.Image>().sprite.name);

            Click("Next");
            Click("Play");
            Until(() => pump.GetComponent<Dorlenia.Lib3D.LegacyAnimationPlayer>().IsClipPlaying("open") && GameObject.Find("Arrow_28") != null);
            Until(() => ProcedureManager.instance.engine.atProcedureEnd && PopupManager.GetPopup("ProcedureEndPopup").IsOpen());
            Assert.False(body.activeSelf);
            Assert.Equal("clip.mp4", UnityEngine.Object.FindObjectOfType<VideoPanel>().videoName);
            Assert.EndsWith("manual.pdf", UnityEngine.Object.FindObjectOfType<Paroxe.PdfRenderer.PDFViewer>().FilePath);
            Until(() => !ProcedureManager.instance.engine.isPlaying);
            Click("Previous");
            Assert.Equal((1, Vector3.zero, Vector3.one, true), (ProcedureManager.instance.engine.currentStepUid, body.transform.localPosition, pump.transform.localScale, body.activeSelf));
        }

        [Fact]
        public void A3DProcedurePlaysInTheChosenLanguageWithItsOwnMedia()
        {
            Publish3D();
            Remote("folders/translations/Pump/proc_check/it.json", "{\"language\":\"it\",\"list\":[{\"type\":0,\"key\":\"STEP_NAME:1\",\"text\":\"Solleva\",\"status\":3}," +
                "{\"type\":0,\"key\":\"16\",\"text\":\"Solleva il corpo\",\"status\":3},{\"type\":1,\"key\":\"17\",\"text\":\"foto.png\",\"status\":3}]}");
            Remote("shared/foto.png", new Texture2D(2, 2).EncodeToPNG());
            PlayerPrefs.SetString("procedureLanguage", "it"); // as the settings' procedure language panel keeps it
            OpenPlayer("pump");
            Click("Play");
            Until(() => Text("bottomText") == "Solleva il corpo" && GameObject.Find("StepImage/Image")?.GetComponent<UnityEngine.UI.Image>().sprite?.name == "foto.png");
            Assert.Equal("Solleva", Text("StepName"));
        }

        [Fact]
        public void AProcedureWithoutTheUsersLanguageOffersItsOwnAndPlaysInTheOneChosen()
        {
            Publish2D();
            PlayerPrefs.SetString("procedureLanguage", "it");
            OpenProcedurePage();
            Click("Open");
            Until(() => GameObject.Find("LanguagesPopup") != null);
            Assert.Equal(new[] { "English" }, GameObject.Find("ProcedureLanguage").GetComponent<TMPro.TMP_Dropdown>().options.Select(o => o.text));
            Click("Yes");
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.Player2DScene.Name && ProcedureManager.instance.engine.isReady);
            Assert.Equal("en", StatusHolder.instance.selectedLanguageCode);
        }

        /// <summary>Feedback typed into the feedback popup and sent, as the player's feedback button offers.</summary>
        static void SendFeedback(string button, string text)
        {
            EngineLoop.Frame(); // the button, shown once the procedure is ready, starts a frame later
            Click(button);
            Until(() => PopupManager.GetPopup("FeedbackInputPanel").IsOpen());
            UserInput.Type(GameObject.Find("FeedbackInputPanel/PopupInput"), text);
            UserInput.Click(PopupManager.GetPopup("FeedbackInputPanel").buttonOk);
            Until(() => PopupManager.GetPopup("FeedbackSentPanel").IsOpen());
        }

        string[] FeedbackSent() => File.Exists(Path.Combine(data, "feedback.json"))
            ? System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(data, "feedback.json"))).AsArray().Select(f => $"{f["procedure_id"]}:{f["step"]}:{f["text"]}").ToArray() : new string[0];

        [Fact]
        public void FeedbackIsSentOnlineAndQueuedOfflineUntilTheNextStart()
        {
            Publish3D();
            Remote("procedures.json", "[{\"id\":7,\"sceneId\":1,\"data\":{\"displayName\":\"Check\",\"databaseId\":7,\"fileName\":\"proc_check.xml\",\"sceneName\":\"Pump\"}}]");
            OpenPlayer("pump");
            SendFeedback("Feedback", "Body is stuck");
            Until(() => !FeedbackQueue.instance.IsSending());
            Assert.Equal(new[] { "7:0:Body is stuck" }, FeedbackSent());

            UserManager.instance.offlineMode = true;
            Click("GotoEnd");
            Until(() => PopupManager.GetPopup("ProcedureEndPopup").IsOpen());
            SendFeedback("EndFeedback", "Valve leaks");
            Assert.Equal(TextManager.Translate("PLAY_FEEDBACK_QUEUE_MESSAGE"), PopupManager.GetPopup("FeedbackSentPanel").GetComponent<PopupInstanceTMPro>().text.text);
            Assert.Single(FeedbackSent());

            EngineLoop.Reset();
            Run(new GameObject("Panels").AddComponent<ReadPendingData>().GetOpenIfNeededCoroutine());
            Assert.True(Run(PendingFilesSender.GetSendPendingDataCoroutine()).success);
            Assert.Equal(new[] { "7:0:Body is stuck", "7::Valve leaks" }, FeedbackSent());
        }

        [Fact]
        public void TheProceduresDatabaseCreatesUpdatesAndDeletesAScenesProcedures()
        {
            var check = new ProcedureInfo("Pump", "proc_check.xml") { displayName = "Check" };
            Assert.True(Run(new RemoteSaveProcedure(1, check)).success);
            check.displayName = "Check again";
            Assert.True(Run(new RemoteSaveProcedure(1, check)).success);
            ProcedureInfo.ProcedureDataForDB listed = Assert.Single(Run(new GetRemoteProcedures(1)).GetContent());
            Assert.Equal((check.databaseId, "Check again"), (listed.databaseId, listed.displayName));
            Assert.True(Run(new RemoteDeleteScene("Pump", true)).success);
            Assert.Empty(Run(new GetRemoteProcedures(1)).GetContent());
        }

        [Fact]
        public void ASaved2DProcedureIsPublishedWithItsTranslations()
        {
            Publish2D();
            OpenProcedurePage();
            ProcedureInfo guide = StatusHolder.instance.selectedModel.procedureInfos.Single(p => p.displayName == "Pump guide");
            new ProcedureTranslationData { language = "it" }.Serialize(guide);
            bool saved = false;
            var anim = ProceduresParser.DeserializeProcedureByType(guide.procedureFileName, File.ReadAllText(guide.localFilePath), null);
            ProcedureUtilities.SaveProcedure(new GameObject("Uploader").AddComponent<Procedure2DUploaders>(), guide, anim, () => saved = true);
            Until(() => PopupManager.mainPopup.IsOpen() && Text("Message") == TextManager.Translate("SUCCESS_SAVE_PROCEDURE"));
            Click("Ok");
            Assert.True(saved && File.Exists(Path.Combine(data, "folders/translations/Manuals/Manuals_guide_1/it.json")));
        }

        [Fact]
        public void TextsAreTranslatedByTheTranslationServiceWithItsKey()
        {
            GoogleTranslate.GoogleKey = "key";
            var list = Run(new GoogleListTranslateCoroutine("en", "it", new[] { "Lift the body", "Stop the pump & check" }));
            Assert.Equal(new[] { "Solleva il corpo", "Ferma il pompa & controlla" }, list.GetContent());
            Assert.Equal("Öffne den deckel", Run(new GoogleTranslateV3Coroutine("en", "de", "Open the cover")).GetContent());
            Assert.False(Run(new GoogleTranslateV2Coroutine("en", "xx", "Lift")).success);
            GoogleTranslate.GoogleKey = "";
            Assert.False(Run(new GoogleTranslateV2Coroutine("en", "it", "Lift")).success);
        }

        [Fact]
        public void AJsonProcedureIsReadIntoStepsOfCommands()
        {
            string json = "{\"header\":{\"modelGuid\":\"pump\"},\"data\":{\"Command\":\"Block\",\"id\":\"Lift\",\"Commands\":[{\"Command\":\"Step\",\"step\":\"baseStep\",\"Commands\":[]}," +
                "{\"Command\":\"Step\",\"step\":\"1\",\"Commands\":[{\"Command\":\"SetActive\",\"obj\":\"0\",\"bounds\":\"(0,2)\",\"active\":true}," +
                "{\"Command\":\"ShowMessage\",\"message\":\"Lift it\",\"bounds\":\"(0,1)\"},{\"Command\":\"SetGhost\",\"obj\":\"0\"}]}]}}";
            DorleniaAnimation lift = ProceduresParser.DeserializeProcedureByType("lift.json", json, null);
            Assert.Equal(("Lift", "pump"), (lift.name, lift.modelGuid));
            Assert.Equal(new[] { DorleniaAnimation.BASESTEP_LABEL, "Step 1" }, lift.steps.Select(s => s.name));
            var show = Assert.IsType<SetActiveCommand>(lift.steps[1].commands[0]);
            Assert.Equal(("0", true, 0f, 2f), (show.objectID.modelGuid, show.endVisible, show.startTime, show.endTime));
            Assert.Equal("Lift it", Assert.IsType<Show2DMessageCommand>(lift.steps[1].commands[1]).message);
            Assert.Contains("unmanaged command type SetGhost", lift.importErrors);
            Assert.Throws<Exception>(() => ProceduresParser.DeserializeProcedureByType("bad.json", json.Replace("ShowMessage", "Shout"), null));
        }

        [Fact]
        public void A2DProcedurePlaysItsStepsAndFollowsTheBranchOfTheClickedButton()
        {
            Publish2D();
            UserInput.Type(OpenProcedurePage().proceduresFilterInputText.gameObject, "pump");
            Click("Open");
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.Player2DScene.Name && ProcedureManager.instance.engine.isReady);
            Click("Play");
            Until(() => Text("bottomText") == "Is the pump running?");
            Click("Next");
            Until(() => Text("bottomText") == "Stop the pump");
            Click("Previous");
            Until(() => Text("bottomText") == "Is the pump running?");

            Click("HomeButton");
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.HomeScene.Name);
            UserInput.Type(OpenProcedurePage().proceduresFilterInputText.gameObject, "pump");
            Click("Open");
            Until(() => Text("Message") == TextManager.Translate("RESUME_SAVED_STATE_MESSAGE")); // in progress
            Click("Yes");
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.Player2DScene.Name && ProcedureManager.instance.engine.isReady);
            Until(() => Text("bottomText") == "Is the pump running?");
            ClickButton2D();
            Until(() => Text("bottomText") == "Check the valve" && PopupManager.GetPopup("ProcedureEndPopup").IsOpen());
        }
    }
}
