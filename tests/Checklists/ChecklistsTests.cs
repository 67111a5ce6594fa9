using System;
using System.IO;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Checklists
{
    /// <summary>Checklists of procedures, filled in the player scene's checklist panel, saved, reported and uploaded.</summary>
    public class ChecklistsTests : Content.ContentTest
    {
        const string Folder = "datasheet/Pump/proc_check/0.0.0";

        /// <summary>The photo check pointed at the stand-in server in the config file, as a user points it.</summary>
        public ChecklistsTests()
        {
            Local("config.txt", File.ReadAllText(Local("config.txt")).TrimEnd('}') + $",\"aiCheckUrl\":\"{Configuration.instance.config.serverRoot}/check_step\"}}");
            Configuration.instance.Init();
        }

        static T Cell<T>() where T : Component => UnityEngine.Object.FindObjectOfType<T>();
        static bool Confirmable => GameObject.Find("ChecklistPanel/Confirm").GetComponent<UnityEngine.UI.Button>().interactable;

        /// <summary>The scene "Pump" (model "pump") whose procedure "Check" asks at its step "Inspect" the checklist's
        /// second page: a title, an image, notes, a row (pressure 1..10, serial, operator, supervisor), a photo checked
        /// by the photo service and a document. The supervisor "sam" of the company.</summary>
        void PublishChecklist()
        {
            PublishScene();
            var show = new SetActiveCommand();
            show.SetObjectID("0");
            var check = new DorleniaAnimation { name = "Check" };
            check.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = 1 });
            check.steps.Add(new DorleniaStep { uid = 1, name = "Inspect", checklistUid = 1, commands = { show } });
            Remote("scenes/Pump/proc_check.xml", check.Serialize());

            var row = new TableElement(new() { "Pressure" }, new()
            {
                new ChecklistTableInput { key = "pressure", inputType = "Numeric", min = 1, max = 10 },
                new ChecklistTableInput { key = "serial", inputType = "Text" },
            }, new ChecklistTableFlag { key = "operator", enabled = true }, new ChecklistTableFlag { key = "supervisor", enabled = true }) { uid = 4 };
            var checklist = new ProcedureChecklist();
            checklist.pages.Add(new ChecklistPage { uid = 0, elements = { new TextElement("Valve check") { uid = 0 } } });
            checklist.pages.Add(new ChecklistPage
            {
                uid = 1,
                elements = { new TextElement("Inspect the valve") { uid = 1 }, new ImageElement("valve.png") { uid = 2 }, new TextBoxElement("notes", false) { uid = 3 }, row,
                    new UploadImageElement("photo", false) { uid = 5, aiValidation = true, aiAssistant = "valve-step" }, new UploadFileElement("report", false) { uid = 6 } }
            });
            Remote($"folders/{Folder}/template/index.xml", checklist.Serialize());
            Remote($"folders/{Folder}/template/assets/valve.png", new Texture2D(2, 2).EncodeToPNG());
            string users = File.ReadAllText(Path.Combine(data, "users.json"));
            Remote("users.json", users.Replace("}]", "},{\"user\":\"sam\",\"password\":\"x\",\"company\":\"company\",\"supervisor\":true}]"));
            File.WriteAllText("report.pdf", "%PDF-1.4"); // the document the device's file browser offers
        }

        /// <summary>Home, training, the model's procedure opened with its checklist and played to the checklist page.</summary>
        static void PlayWithChecklist()
        {
            Sync();
            ModelButtonScript.onModelSelected();
            Click("Open");
            Until(() => Shows("PLAY_WITH_CHECKLIST_QUESTION"));
            Click("Yes");
            Play();
        }

        /// <summary>Home, training and its sync; the model "pump" chosen.</summary>
        static void Sync()
        {
            SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training");
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "pump");
        }

        static bool Shows(string message) => PopupManager.AnyPopupIsOpen() && GameObject.Find("Message").GetComponent<TMPro.TMP_Text>().text == TextManager.Translate(message);

        /// <summary>The player loaded, played to the checklist page and the page's cells started.</summary>
        static void Play()
        {
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.Player3DScene.Name && ProcedureManager.instance.engine.isReady);
            Click("Play");
            Until(() => Cell<ChecklistPlayInputPDF>() != null);
            EngineLoop.Frame(); // the page shown, its cells start
        }

        static void Type(GameObject field, string text) => UserInput.Type(field.GetComponentInChildren<TMPro.TMP_InputField>().gameObject, text);

        /// <summary>Every cell of the page filled as a user does (the notes when given); the photo taken and passed by
        /// the photo check.</summary>
        static void FillPage(string notes = "Seal worn", string pressure = "4.5")
        {
            if (notes != null) Type(Cell<ChecklistPlayCellTextBox>().gameObject, notes);
            var inputs = UnityEngine.Object.FindObjectsOfType<ChecklistPlayCellInputField>();
            Type(inputs[0].gameObject, pressure);
            Type(inputs[1].gameObject, "SN-7");
            UserInput.Choose(Cell<ChecklistPlayCellDropdown>().GetComponentInChildren<TMPro.TMP_Dropdown>().gameObject, "sam");
            Click("TakePhoto");
            Click("CapturePhoto");
            Click("ConfirmPhoto");
            Until(() => Shows("SUCCESS_PHOTO_AI"));
            Click("Ok");
            Click("AddDocument");
            Until(() => GameObject.Find("ChangeDocument") != null);
        }

        [Fact]
        public void AChecklistFilledInTrainingIsSavedWithItsReportAndUploaded()
        {
            PublishChecklist();
            PlayWithChecklist();
            Assert.NotNull(Cell<ChecklistPlayCellImage>().GetComponentInChildren<UnityEngine.UI.Image>().sprite);
            FillPage();
            Assert.Equal("ann", UnityEngine.Object.FindObjectsOfType<ChecklistPlayCellInputField>()[2].InputField.Text);
            string guid = ProcedureManager.instance.engine.sessionGuid;
            SimpleFileBrowser.FileBrowser.NextPick = Local($"{Folder}/data/{guid}/assets/report.pdf"); // the saved copy picked again
            Click("ChangeDocument");
            Until(() => !SimpleFileBrowser.FileBrowser.IsOpen);
            Assert.True(File.Exists(Local($"{Folder}/data/{guid}/assets/report.pdf")), "the saved document kept");

            Click("Confirm");
            Until(() => !GameObject.Find("ChecklistPanel") && !PopupManager.mainPopup.IsOpen());
            Assert.True(PopupManager.GetPopup("ProcedureEndPopup").IsOpen()); // every page confirmed
            var saved = ProcedureChecklist.DeserializeResult(File.ReadAllText(Local($"{Folder}/data/{guid}/data.json")));
            Assert.Equal(new[] { "Seal worn", "4.5", "SN-7", "ann", "sam", "Photo_photo.png", "report.pdf" },
                new[] { "notes", "pressure", "serial", "operator", "supervisor", "photo", "report" }.Select(k => saved.stepChecklistResults.Single(r => r.key == k).value));
            string report = File.ReadAllText(Local($"{Folder}/data/{guid}/index.html"));
            Assert.All(new[] { "Seal worn", "4.5", "SN-7", "sam", "assets/Photo_photo.png" }, value => Assert.Contains(value, report));
            foreach (string file in new[] { "data.json", "index.html", "assets/Photo_photo.png", "assets/report.pdf" })
                Assert.True(File.Exists(Path.Combine(data, $"folders/{Folder}/data/{guid}/{file}")), file);
        }
    
        [Fact]
        public void AChecklistSavedOfflineIsQueuedAndSentAtTheNextStart()
        {
            PublishChecklist();
            PlayWithChecklist();
            Type(Cell<ChecklistPlayCellTextBox>().gameObject, "Seal worn");
            UserManager.instance.offlineMode = true;
            Click("Confirm");
            Until(() => !GameObject.Find("ChecklistPanel"));
            string guid = ProcedureManager.instance.engine.sessionGuid, sent = Path.Combine(data, $"folders/{Folder}/data/{guid}/data.json");
            Assert.True(File.Exists(Local($"{Folder}/data/{guid}/index.html")) && File.Exists(Local("checklistQueue.json")) && !File.Exists(sent));

            EngineLoop.Reset(); // the next start, online
            Run(new LoginRequest("ann", "secret"));
            SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training"); // the model list offers the pending data when it opens
            Until(() => Shows("SEND_PENDING_FILES_POPUP_MESSAGE"));
            Click("Ok");
            Until(() => Shows("SEND_PENDING_FILES_SUCCESS"));
            Assert.Contains("Seal worn", File.ReadAllText(sent));
            Assert.False(File.Exists(Local("checklistQueue.json")));
        }

        /// <summary>A 2D procedure's checklist template comes with the procedure downloaded from its row in training.</summary>
        [Fact]
        public void A2DProcedureDownloadedFromItsRowGetsItsChecklistTemplate()
        {
            var guide = new DorleniaAnimation { name = "Pump guide", procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
            guide.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = 1 });
            guide.steps.Add(new DorleniaStep { uid = 1, name = "Inspect", checklistUid = 0, nextStepUid = -1 });
            Remote("scenes/-2d-procedures-/Manuals_guide_1.xml", guide.Serialize());
            var checklist = new ProcedureChecklist();
            checklist.pages.Add(new ChecklistPage { uid = 0, elements = { new TextElement("Valve check") { uid = 0 } } });
            const string template = "datasheet/-2d-procedures-/Manuals_guide_1/0.0.0/template/index.xml";
            Remote("folders/" + template, checklist.Serialize());
            SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training");
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "Manuals");
            ModelButtonScript.onModelSelected();
            Assert.False(File.Exists(Local(template)));

            Click("Download");
            Until(() => GameObject.Find("Download") == null && !PopupManager.AnyPopupIsOpen()); // downloaded: the row hides it
            Assert.Equal(checklist.Serialize(), File.ReadAllText(Local(template)));
            Assert.True(StatusHolder.instance.selectedModel.procedureInfos.Single().availableOffline);
        }

        /// <summary>Outside training a page with a required cell left empty can't be confirmed; a value out of its range
        /// is kept but sends the datasheet back to validation at its page; the results are saved with the datasheet.</summary>
        [Fact]
        public void AMaintenancePageIsConfirmedOnlyWhenItsRequiredCellsAreFilled()
        {
            PublishChecklist();
            Sync();
            StatusHolder status = StatusHolder.instance;
            status.menuMode = MenuMode.Maintenance;
            status.selectedProcedure = status.selectedModel.procedureInfos.Single();
            status.selectedDatasheet = status.selectedProcedure.CreateNewDatasheet(new DatasheetMetadataForDB()); // as the datasheet page's play does
            GenericSettings<Dalvatro_AppSettings>.instance.GoToPlayer();
            Play();
            FillPage(notes: null, pressure: "12");
            Assert.False(Confirmable);
            Type(Cell<ChecklistPlayCellTextBox>().gameObject, "Seal worn");
            Assert.True(Confirmable);

            UserManager.instance.offlineMode = true;
            Click("Confirm");
            Until(() => Shows("CHECKLIST_INVALID_MESSAGE"));
            Assert.Equal(ExecutionStatus.to_validate, status.selectedDatasheet.status);
            var saved = ProcedureChecklist.DeserializeResult(File.ReadAllText(Local($"{Folder}/data/{status.selectedDatasheet.uid}/data.json")));
            Assert.Equal("12", saved.stepChecklistResults.Single(r => r.key == "pressure").value);
            Assert.True(ChecklistManager.IsPendingChecklistAvailable());
        }
    }
}
