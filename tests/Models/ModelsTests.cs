using System;
using System.IO;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using Host;
using Host.Scenes;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests.Models
{
    /// <summary>The home scene's model list: the rows a menu mode lists, their thumbnails and the editor's new models.</summary>
    public class ModelsTests : Content.ContentTest
    {
        /// <summary>
        /// Null when there is no page manager or no current page.
        /// </summary>
        static string Page => PageManager.instanceIsValid ? PageManager.instance.currentPage?.name : null;
        /// <summary>
        /// Null while the main popup is closed, so waits can compare it with a translated text.
        /// </summary>
        static string Message => PopupManager.mainPopup.IsOpen() ? ((PopupInstanceTMPro)PopupManager.mainPopup).text.text : null;
        static PopupInstance NamePopup => PopupManager.GetPopup("ModelsInputFieldPopup");

        /// <summary>
        /// Ordering by dataIndex gives the list's own order, whatever order FindObjectsOfType
        /// returns.
        /// </summary>
        static ModelButtonScript[] Rows() => UnityEngine.Object.FindObjectsOfType<ModelButtonScript>().OrderBy(r => r.dataIndex).ToArray();
        static string[] Names() => Rows().Select(r => r.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text).ToArray();
        static ModelButtonScript Row(string model) => Rows().Single(r => r.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text == model);
        /// <summary>The width of the thumbnail a row shows, 0 while it shows its placeholder.</summary>
        static int Thumbnail(string model) => Row(model).transform.Find("Thumbnail") is Transform t && t.gameObject.activeSelf ? t.GetComponent<Image>().sprite.texture.width : 0;

        /// <summary>A 2D procedure of the model "Manuals" beside the 3D scene "Pump".</summary>
        void Publish()
        {
            PublishScene();
            var guide = new DorleniaAnimation { name = "Guide", procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
            guide.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = -1 });
            Remote("scenes/-2d-procedures-/Manuals_guide_1.xml", guide.Serialize());
        }

        static void Home()
        {
            SceneManager.LoadScene(HomeScene.Name);
            Until(() => Page == "Home");
        }

        /// <summary>The model list of the training menu, once its sync is done.</summary>
        static void Training()
        {
            Home();
            Click("Training");
            Until(() => Page == "ModelSelection" && !PopupManager.AnyPopupIsOpen());
        }

        /// <summary>The model list of the editor menu option (the home page's editor button holds it), for a user with the
        /// editor and assistant rights.</summary>
        static void Editor()
        {
            Home();
            // Both rights are set only on the logged user in memory.
            UserManager.instance.loggedUser.editor2dAvailable = UserManager.instance.loggedUser.assistantEditing = true;
            var button = Shared.CanvasButton("EditorOption", null);
            button.gameObject.SetActive(false);
            // Reaches the editor model list through an Editor2DButton wired by hand to an inactive
            // button, then clicked in code.
            Ui.Set(button.gameObject.AddComponent<Editor2DButton>(), "mainButton", button).OnClick();
            Until(() => Page == "ModelSelection" && !PopupManager.AnyPopupIsOpen());
        }

        string Png(string name, int size)
        {
            string file = Path.Combine(WorkDir, "pictures", name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The PNG is size × size, so the thumbnail widths of 3 and 4 tell which picture is
            // shown.
            File.WriteAllBytes(file, new Texture2D(size, size).EncodeToPNG());
            return file;
        }

        [Fact]
        public void TrainingListsTheModelsWithTheirThumbnailsAndAModelsRowOpensItsProcedures()
        {
            Publish();
            Training();
            Assert.Equal(new[] { "Manuals", "pump" }, Names());
            Assert.Equal(TextManager.Translate("MODELS_FOUND", 2), Text("ModelsFound"));
            Assert.Equal(("Training/Models", "Training"), (GameObject.Find("Topbar").transform.Find("Title").GetComponent<TMPro.TMP_Text>().text, Text("Header")));
            // Only the editor's list offers creating a model.
            Assert.Null(GameObject.Find("CreateModel"));
            Until(() => Thumbnail("pump") == 2);
            // "Manuals" has no thumbnail, so it keeps its placeholder.
            Assert.Equal(0, Thumbnail("Manuals"));

            UserInput.Click(Row("pump").transform.Find("Select").gameObject);
            Assert.Equal("ProcedureSelection", Page);
            Assert.Equal("pump", StatusHolder.instance.selectedModel.displayName);
            Until(() => UnityEngine.Object.FindObjectOfType<ProcedureButton>()?.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text == "Check");
        }

        [Fact]
        public void TheModelListFiltersByNameAndProcedureTypeAndKeepsItsSearchWhenReopened()
        {
            Publish();
            Training();
            UserInput.Type(GameObject.Find("ModelSearch"), "MAN");
            Assert.Equal(new[] { "Manuals" }, Names());
            // A search of only spaces lists everything again.
            UserInput.Type(GameObject.Find("ModelSearch"), "  ");
            Assert.Equal(new[] { "Manuals", "pump" }, Names());

            Click("Products3D");
            Assert.Equal(new[] { "pump" }, Names());
            Click("Products2D");
            Assert.Equal(new[] { "Manuals" }, Names());
            Click("ProductsAR");
            // With no matching rows the list container is gone and the empty notice is shown
            // instead.
            Assert.Null(GameObject.Find("Models"));
            Assert.NotNull(GameObject.Find("NoModelsFound"));
            Assert.Equal(TextManager.Translate("MODELS_FOUND", 0), Text("ModelsFound"));

            Click("AllProducts");
            UserInput.Type(GameObject.Find("ModelSearch"), "pu");
            Click("HomeButton");
            Click("Training");
            Until(() => Page == "ModelSelection");
            // Reopening the training list keeps the typed search and its filter.
            Assert.Equal("pu", GameObject.Find("ModelSearch").GetComponent<TMPro.TMP_InputField>().text);
            Assert.Equal(new[] { "pump" }, Names());
        }

        [Fact]
        public void TheEditorCreatesAModelWithAThumbnailThatUploadsComesBackIsReplacedAndDeleted()
        {
            Editor();
            Click("CreateModel");
            // NextPick is set before the click, so the file browser returns this file.
            FileBrowser.NextPick = Png("first.png", 3);
            Click("AddImage");
            Until(() => GameObject.Find("DeleteImage") != null);
            UserInput.Type(GameObject.Find("PopupInput"), "New pump!");
            UserInput.Type(GameObject.Find("AssistantId"), " demo ");
            Click("Ok");
            Until(() => Page == "ProcedureSelection" && !PopupManager.AnyPopupIsOpen());
            ModelData model = StatusHolder.instance.selectedModel;
            // "New pump!" is saved as "New-pump": the space becomes a hyphen and "!" is dropped. "
            // demo " is saved as the id "demo" with the assistant named "Demo".
            Assert.Equal(("New-pump", "New-pump.png", "Demo"), (model.displayName, model.thumbFileName, model.assistantSettings.assistantName));
            Assert.True(File.Exists(Path.Combine(data, "assetbundles/New-pump.png")));
            Assert.Contains("\"assistantId\":\"demo\"", File.ReadAllText(Path.Combine(data, "assetbundles/New-pump.json")));
            Assert.Contains("New-pump", File.ReadAllText(Local("proceduresList.json")));

            SynchronizationManager.instance.ShowModelsList();
            Until(() => Thumbnail("New-pump") == 3);
            UserInput.Click(Row("New-pump").transform.Find("EditImage").gameObject);
            FileBrowser.NextPick = Png("second.png", 4);
            Click("ChangeImage");
            // A model that already has an image asks before its image is overwritten.
            Until(() => Message == TextManager.Translate("OVERWRITE_MODEL_IMAGE"));
            UserInput.Click(PopupManager.mainPopup.buttonYes);
            Until(() => Thumbnail("New-pump") == 4);
            var uploaded = new Texture2D(1, 1);
            uploaded.LoadImage(File.ReadAllBytes(Path.Combine(data, "assetbundles/New-pump.png")));
            Assert.Equal(4, uploaded.width);

            Click("DeleteImage");
            Until(() => Message == TextManager.Translate("DELETE_MODEL_IMAGE"));
            UserInput.Click(PopupManager.mainPopup.buttonYes);
            Until(() => !File.Exists(Path.Combine(data, "assetbundles/New-pump.png")) && GameObject.Find("NoImage") != null);
            // Deleting the image also removes the local copy.
            Assert.False(File.Exists(Path.Combine(Configuration.instance.persistentBundlePath, "New-pump.png")));
        }

        [Fact]
        public void ANewModelNeedsAFreeNameAndAKnownAssistant()
        {
            Publish();
            Editor();
            Click("CreateModel");
            UserInput.Type(GameObject.Find("PopupInput"), "pump");
            Click("Ok");
            Until(() => Message == TextManager.Translate("ERROR_MODEL_NAME_ALREADY_USED"));
            UserInput.Click(PopupManager.mainPopup.buttonOk);
            Until(() => NamePopup.IsOpen());
            // After a refusal the name popup reopens with what was typed.
            Assert.Equal("pump", NamePopup.getInputFieldValue());

            UserInput.Type(GameObject.Find("PopupInput"), "Valve");
            UserInput.Type(GameObject.Find("AssistantId"), "nobot");
            Click("Ok");
            Until(() => Message == TextManager.Translate("INVALID_BOT_ID"));
            UserInput.Click(PopupManager.mainPopup.buttonOk);
            Until(() => NamePopup.IsOpen());
            Assert.Equal(("Valve", "nobot"), (NamePopup.getInputFieldValue(), GameObject.Find("AssistantId").GetComponent<TMPro.TMP_InputField>().text));
            Assert.DoesNotContain(StatusHolder.instance.modelList, m => m.displayName == "Valve");
            // A refused model is never added and the list page stays open.
            Assert.Equal("ModelSelection", Page);
        }
    
        [Fact]
        public void TheEditorGivesAModelAKnownAssistantThatTrainingShowsAndTakesItAway()
        {
            Publish();
            Editor();
            GameObject Part(string model, string name) => Row(model).transform.Find(name).gameObject;
            string saved() => File.ReadAllText(Path.Combine(data, "assetbundles/Manuals.json"));
            UserInput.Click(Part("Manuals", "AddAssistant"));
            Until(() => PopupManager.GetPopup("EditAIPopup").IsOpen());
            UserInput.Type(GameObject.Find("PopupInput"), "demo");
            Click("Ok");
            // Once the model has an assistant, EditAssistant takes the place of AddAssistant.
            Until(() => Part("Manuals", "EditAssistant").activeSelf && !PopupManager.AnyPopupIsOpen());
            Assert.Contains("\"assistantName\":\"Demo\"", saved());

            Training();
            // Training shows the icon only for the model with an assistant, and never the edit
            // button.
            Assert.Equal((true, false, false), (Part("Manuals", "AssistantIcon").activeSelf, Part("pump", "AssistantIcon").activeSelf, Part("Manuals", "EditAssistant").activeSelf));

            Editor();
            UserInput.Click(Part("Manuals", "EditAssistant"));
            Until(() => PopupManager.GetPopup("EditAIPopup").IsOpen());
            // An empty id takes the assistant away.
            UserInput.Type(GameObject.Find("PopupInput"), "");
            Click("Ok");
            Until(() => Part("Manuals", "AddAssistant").activeSelf && !PopupManager.AnyPopupIsOpen());
            Assert.DoesNotContain("demo", saved());
        }
    
        [Fact]
        public void TheTopBarsAiButtonOpensTheSelectedModelsAssistantThatAnswersAloudAndIsClosed()
        {
            Publish();
            // The assistant is given through the model's JSON file on the server.
            Remote("assetbundles/Manuals.json", "{\"assistantId\":\"demo\"}");
            Training();
            UserInput.Click(Row("pump").transform.Find("Select").gameObject);
            // "pump" has no assistant, so its top bar has no AI button.
            Assert.Null(GameObject.Find("AiButton"));
            Training();
            UserInput.Click(Row("Manuals").transform.Find("Select").gameObject);
            Click("AiButton");
            var assistant = UnityEngine.Object.FindObjectOfType<AiManager2D>();
            var panel = (AIPopup)assistant.chatUI;
            // The first chat message is the assistant's own, sent on opening.
            Until(() => panel.chatMessages.Count == 1 && !assistant.aiHelper.StillWaitingAnswerCompletion() && !PopupManager.AnyPopupIsOpen());
            Assert.Equal("Demo", Text("BotName"));
            // The AI button stays disabled while the panel is open and is enabled again on
            // closing.
            Assert.False(GameObject.Find("AiButton").GetComponent<Button>().interactable);

            UserInput.Type(GameObject.Find("ChatInput"), "where is the manual");
            Click("Send");
            Until(() => GameObject.Find("Speaker") != null);
            Until(() => GameObject.Find("MicIdle") != null && !assistant.aiHelper.StillWaitingAnswerCompletion());
            Assert.Equal(("where is the manual", "Open the <color=\"blue\">manual</color> in the <i>documents</i> page."), (panel.chatMessages[1].message, panel.chatMessages[2].message));
            Click("CloseAssistant");
            EngineLoop.Frame();
            Assert.True(GameObject.Find("AiPanel") == null && !assistant.IsAssistantOpen() && GameObject.Find("AiButton").GetComponent<Button>().interactable);
        }

        [Fact]
        public void WhenTheConnectionDropsTheEditorsListSendsHomeAndTheTrainingListDisablesModelsNotDownloaded()
        {
            Publish();
            Editor();
            // This flag is static, so the finally block resets it to keep later tests online.
            Dorlenia.HTTP.PollConnectionCoroutine.debugSimulateOffline = true;
            try
            {
                ConnectionManager.instance.StartPolling();
                Until(() => Message == TextManager.Translate("FORCE_EXIT_EDIT_OFFLINE_MESSAGE"));
                UserInput.Click(PopupManager.mainPopup.buttonOk);
                Until(() => Page == "Home" && UserManager.instance.offlineMode);

                Click("Training");
                Until(() => Page == "ModelSelection");
                bool Enabled(string model) => Row(model).transform.Find("Select").GetComponent<Button>().interactable;
                bool Notice(string model) => Row(model).transform.Find("UnavailableOffline").gameObject.activeSelf;
                // The downloaded 2D model "Manuals" stays enabled, while "pump" is disabled and
                // shows the offline notice.
                Assert.Equal((true, false, false, true), (Enabled("Manuals"), Notice("Manuals"), Enabled("pump"), Notice("pump")));
            }
            finally { Dorlenia.HTTP.PollConnectionCoroutine.debugSimulateOffline = false; }
        }
    }
}
