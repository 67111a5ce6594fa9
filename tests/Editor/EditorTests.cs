using System;
using System.IO;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using Host;
using Host.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Editor
{
    /// <summary>2D procedures made in the editor scene, reached from the home scene's Editor menu.</summary>
    public class EditorTests : Content.ContentTest
    {
        /// <summary>
        /// Waits through Until until the object exists, because scenes load and UI is built over
        /// several frames.
        /// </summary>
        static GameObject Find(string name) { Until(() => GameObject.Find(name) != null); return GameObject.Find(name); }
        static void Type(string name, string text) => UserInput.Type(Find(name), text);
        /// <summary>
        /// Hides the base Text helper so that it also waits for the object before reading its TMP
        /// text.
        /// </summary>
        static new string Text(string name) => Find(name).GetComponent<TMPro.TMP_Text>().text;
        static ProcedureManager Manager => ProcedureManager.instance;

        /// <summary>ann may edit 2D procedures; the model "Manuals" has the published procedure "Cover guide".</summary>
        public EditorTests()
        {
            // Each test starts logged in with the 2D editing right, and with "Cover guide" already
            // on the server for the model "Manuals".
            LoginWith(true);
            var cover = new DorleniaAnimation { name = "Cover guide", description = "", procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
            // A nextStepUid of -1 ends the step chain, as the chain asserts below show for the
            // last step.
            cover.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = -1 });
            // This is the only file in the 2D procedures folder until a test saves one, which the
            // empty-name test relies on.
            Remote("scenes/-2d-procedures-/Manuals_Cover_1.xml", cover.Serialize());
        }

        void LoginWith(bool editor)
        {
            string users = Path.Combine(data, "users.json");
            // The optional group swaps an existing "editing2d" flag, so calling this twice still
            // leaves a single flag. For example, "editing2d":true,"key_access" becomes
            // "editing2d":false,"key_access", and a bare "key_access" gains the flag in front of
            // it.
            File.WriteAllText(users, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(users), "(\"editing2d\":\\w+,)?\"key_access\"", $"\"editing2d\":{(editor ? "true" : "false")},\"key_access\""));
            // The user is reset before logging in again so that the rewritten right is read.
            UserManager.instance.ResetUser();
            Assert.True(Run(new LoginRequest("ann", "secret")).success);
        }

        /// <summary>Home, the Editor menu and the model chosen, as the model list does.</summary>
        static ProcedureSelectionPage OpenEditorPage()
        {
            // Home is reloaded only when another scene is active.
            if (SceneManager.GetActiveScene().name != HomeScene.Name) SceneManager.LoadScene(HomeScene.Name);
            Click("Editor2D");
            // Clicks must wait until the model sync is done and its popups are closed.
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            // Sets the selected model directly and calls the handler a model row calls, instead of
            // clicking a row.
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "Manuals");
            ModelButtonScript.onModelSelected();
            var page = UnityEngine.Object.FindObjectOfType<ProcedureSelectionPage>();
            // At least one row always comes, because the constructor published "Cover guide" for
            // this model.
            Until(() => page.GetComponentsInChildren<ProcedureButton>().Length > 0);
            return page;
        }

        /// <summary>Types into a popup's field and confirms it.</summary>
        static void Answer(string popup, string text)
        {
            Until(() => PopupManager.GetPopup(popup).IsOpen());
            // The popup is looked up again once it is open.
            Transform p = PopupManager.GetPopup(popup).transform;
            UserInput.Type(p.Find("PopupInput").gameObject, text);
            UserInput.Click(p.Find("Ok").gameObject);
        }

        /// <summary>Waits for the main popup's alert (a save's result) and confirms it.</summary>
        static string Confirm()
        {
            // The test waits for Ok to be shown as well as for the popup to open, so a main popup
            // without Ok is not taken for the result.
            Until(() => PopupManager.mainPopup.IsOpen() && PopupManager.mainPopup.transform.Find("Ok").gameObject.activeSelf);
            string message = PopupManager.mainPopup.transform.Find("Message").GetComponent<TMPro.TMP_Text>().text;
            UserInput.Click(PopupManager.mainPopup.transform.Find("Ok").gameObject);
            return message;
        }

        /// <summary>
        /// The editor counts as ready only with its scene active, a valid manager, a ready engine
        /// with a current step, and no popup open. Steps wait on this after every action that
        /// rebuilds the editor.
        /// </summary>
        static void EditorReady() => Until(() => SceneManager.GetActiveScene().name == Editor2DScene.Name && ProcedureManager.instanceIsValid
            && Manager.engine.isReady && Manager.engine.curStep != null && !PopupManager.AnyPopupIsOpen());

        /// <summary>
        /// Returns null when no row has the title, so callers can wait for a row to appear or
        /// vanish.
        /// </summary>
        static ProcedureButton Row(string title) =>
            UnityEngine.Object.FindObjectsOfType<ProcedureButton>().FirstOrDefault(b => b.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text == title);

        static void DeleteStep(string row)
        {
            // Deleting a step asks for confirmation through the main popup's Yes.
            ClickRow(row, "StepControls/DeleteStep");
            Until(() => PopupManager.mainPopup.IsOpen());
            UserInput.Click(PopupManager.mainPopup.transform.Find("Yes").gameObject);
            EditorReady();
        }

        static void ClickRow(string rowName, string button) => UserInput.Click(Find(rowName).transform.Find(button).gameObject);

        /// <summary>A new procedure "Pump check" on the model, opened in the editor.</summary>
        static void CreateProcedure()
        {
            OpenEditorPage();
            Click("CreateProcedure");
            Answer(CreateProcedureButton.GUID_PROCEDURES_POPUP, "Pump check");
            Confirm();
            EditorReady();
        }

        /// <summary>A procedure's name, state, steps with their links and commands.</summary>
        static string[] Shape(DorleniaAnimation a) => a.steps.Select(s => $"{s.uid} {s.name} > {s.nextStepUid}: " +
            string.Join(", ", s.commands.Select(c => $"{c.uid} {c.GetType().Name} {c.GetDescriptiveCommandParams()}"))).Prepend($"{a.name} {a.description} {a.draft}").ToArray();

        /// <summary>
        /// The path is relative to the server's data folder:
        /// scenes/&lt;sceneName&gt;/&lt;procedureFileName&gt;.
        /// </summary>
        static string ServerFile(ProcedureInfo info) => Path.Combine("scenes", info.sceneName, info.procedureFileName);

        [Fact]
        public void AProcedureMadeInTheEditorWithAButtonAndABranchIsPublishedAndReopensEqual()
        {
            CreateProcedure();
            // A new procedure starts with the base step and one step named "Step 1".
            Assert.Equal(new[] { DorleniaAnimation.BASESTEP_LABEL, "Step 1" }, Manager.anim.steps.Select(s => s.name));
            Click("AddStepButton");
            // AddStepButton appends a step and makes it the current one.
            Until(() => Manager.anim.steps.Count == 3 && Manager.engine.curStep == Manager.anim.steps[2]);
            // This reference is kept so the branch and its message can be checked by uid after
            // publishing.
            DorleniaStep second = Manager.anim.steps[2];
            Type("StepNameInput", "Check the valve");
            Type("NoteInput", "Open the valve");
            EditorReady();

            ClickRow("STEP 1", "SelectStep");
            Until(() => Manager.engine.curStep == Manager.anim.steps[1]);
            Type("NoteInput", "Is the pump running?");
            EditorReady();
            Click("AddButton");
            Type("ButtonTextInput", "Yes");
            Click("ButtonGoTo");
            // The branch target is picked in the step browser by the name typed above.
            UserInput.Click(Find("StepBrowser").GetComponentsInChildren<StepElem>().Single(e => e.transform.Find("ChoiceName").GetComponent<TMPro.TMP_Text>().text == "Check the valve").transform.Find("ChooseStep").gameObject);
            Click("ConfirmStep");
            Assert.Equal("Check the valve", Find("ButtonGoTo").GetComponentInChildren<TMPro.TMP_Text>().text);

            Click("Publish");
            Assert.Equal(TextManager.Translate("SUCCESS_SAVE_PROCEDURE"), Confirm());
            ProcedureInfo info = StatusHolder.instance.selectedProcedure;
            string saved = Run(new ReadTextFileThread(info.localFilePath)).GetContent();
            // The server copy is read as UTF-16 and must match the local text exactly.
            Assert.Equal(saved, System.Text.Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(data, ServerFile(info)))));
            DorleniaAnimation published = ProceduresParser.DeserializeProcedureByType(info.procedureFileName, saved, Manager.objectSystem);
            Assert.False(published.draft);
            // Index 1 is the first step after the base step.
            DorleniaStep first = published.steps[1];
            Assert.Equal("Yes", first.commands.OfType<Button2DCommand>().Single().text);
            Assert.Equal(second.uid, first.commands.OfType<CheckActionSetBranchCommand>().Single().destinationStep);
            Assert.Equal("Open the valve", published.GetStepByUid(second.uid).commands.OfType<Show2DMessageCommand>().Single().message);

            Click("BackEditor"); // home keeps the model chosen: the procedure page lists the new procedure
            Until(() => Row("Pump check") != null);
            ProcedureButton row = Row("Pump check");
            UserInput.Click(row.transform.Find("Open").gameObject);
            EditorReady();
            // After reopening from the list, the procedure must have the shape that was published.
            Assert.Equal(Shape(published), Shape(Manager.anim));
        }

        [Fact]
        public void ARenameIsSavedOnLeavingTheEditorAndANameAlreadyUsedOnTheModelIsRefused()
        {
            CreateProcedure();
            Click("RenameProcedure");
            Answer(CreateProcedureButton.GUID_PROCEDURES_POPUP, "Cover guide");
            // "Cover guide" already exists on the same model from the constructor, so the rename
            // is refused.
            Assert.Equal(TextManager.Translate("ERROR_PROCEDURE_NAME_ALREADY_USED"), Confirm());

            Click("RenameProcedure");
            // The description is typed while the rename popup is open, and the name is confirmed
            // with it.
            Type("DescriptionInput", "Weekly");
            Answer(CreateProcedureButton.GUID_PROCEDURES_POPUP, "Valve check");
            Assert.Equal("Valve check", Text("ProcedureTitle"));
            Click("BackEditor"); // leaving with the rename unsaved asks to save it
            Until(() => PopupManager.mainPopup.IsOpen());
            UserInput.Click(PopupManager.mainPopup.transform.Find("Yes").gameObject);
            Confirm();
            Until(() => Row("Valve check") != null);
            ProcedureInfo info = StatusHolder.instance.selectedProcedure;
            DorleniaAnimation saved = ProceduresParser.DeserializeProcedureByType(info.procedureFileName, Run(new ReadTextFileThread(info.localFilePath)).GetContent(), null);
            Assert.Equal(("Valve check", "Weekly"), (saved.name, saved.description));
        }

        [Fact]
        public void ANewProcedureWithoutANameIsRefusedAndNothingIsSaved()
        {
            OpenEditorPage();
            Click("CreateProcedure");
            Answer(CreateProcedureButton.GUID_PROCEDURES_POPUP, "");
            Assert.Equal(TextManager.Translate("ERROR_PROCEDURE_NAME_EMPTY"), Confirm());
            // A refused name never opens the editor scene.
            Assert.Equal(HomeScene.Name, SceneManager.GetActiveScene().name);
            // Only the constructor's file remains on the server.
            Assert.Single(Directory.GetFiles(Path.Combine(data, "scenes", "-2d-procedures-")));
        }

        [Fact]
        public void AProcedureDeletedFromItsRowLeavesTheServerAndTheList()
        {
            OpenEditorPage();
            UserInput.Click(Row("Cover guide").transform.Find("Delete").gameObject);
            Until(() => PopupManager.mainPopup.IsOpen());
            UserInput.Click(PopupManager.mainPopup.transform.Find("Yes").gameObject);
            Assert.Equal(TextManager.Translate("SUCCESS_DELETE_PROCEDURE"), Confirm());
            Assert.False(File.Exists(Path.Combine(data, "scenes", "-2d-procedures-", "Manuals_Cover_1.xml")));
            Until(() => Row("Cover guide") == null);
        }

        [Fact]
        public void TheEditorIsLeftWhenTheConnectionIsLost()
        {
            CreateProcedure();
            // A short polling delay makes the loss show up within a few frames.
            ConnectionManager.instance.pollingDelaySeconds = 0.1f;
            ConnectionManager.instance.StartPolling();
            Configuration.instance.simulateOffline = true;
            Assert.Equal(TextManager.Translate("CONNECTION_LOST_DURING_EDIT"), Confirm());
            Until(() => SceneManager.GetActiveScene().name == HomeScene.Name);
        }

        [Fact]
        public void TheEditorMenuStaysClosedToAUserWithoutTheRight()
        {
            LoginWith(false);
            SceneManager.LoadScene(HomeScene.Name);
            Click("Editor2D");
            // One frame passes so the click has been handled before the button state is checked.
            EngineLoop.Frame();
            Assert.False(Find("Editor2D").GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.NotEqual(MenuMode.Editor, StatusHolder.instance.menuMode);
        }

        [Fact]
        public void StepsAddedAfterAStepJoinTheChainADeletedStepPassesOnItsLinkAndTheLastStepIsNeverLeftOut()
        {
            CreateProcedure();
            // AddStepHere inserts after that row's step, so after both inserts the list order is
            // the chain order.
            ClickRow("STEP 1", "StepControls/AddStepHere");
            EditorReady();
            ClickRow("STEP 2", "StepControls/AddStepHere");
            EditorReady();
            int[] uids = Manager.anim.steps.Select(s => s.uid).ToArray();
            // Each step points to the next one in the list, and the last step ends with -1.
            Assert.Equal(new[] { uids[1], uids[2], uids[3], -1 }, Manager.anim.steps.Select(s => s.nextStepUid));

            // Deleting the middle step passes its link on, so step 1 now points to step 3.
            DeleteStep("STEP 2");
            Assert.Equal(new[] { uids[1], uids[3], -1 }, Manager.anim.steps.Select(s => s.nextStepUid));
            // The former step 3 is now the row named "STEP 2", which leaves one step.
            DeleteStep("STEP 2");
            DorleniaStep only = Manager.anim.steps[1];
            DeleteStep("STEP 1"); // the only step: an empty one takes its place
            Assert.Equal(2, Manager.anim.steps.Count);
            // The replacement is a new step and not the deleted one.
            Assert.DoesNotContain(only, Manager.anim.steps);
            Assert.Equal(Manager.anim.steps[1].uid, Manager.anim.steps[0].nextStepUid);
        }

        [Fact]
        public void AnImageChosenInTheMediaBrowserIsShownOnTheStepAndSaved()
        {
            // The media browser lists this 2x2 PNG from the server's shared folder.
            Remote("shared/pump.png", new Texture2D(2, 2).EncodeToPNG());
            CreateProcedure();
            DorleniaStep step = Manager.engine.curStep;
            Click("AddMedia");
            Until(() => UnityEngine.Object.FindObjectsOfType<MultimediaElem>().Length == 1);
            UserInput.Click(UnityEngine.Object.FindObjectOfType<MultimediaElem>().gameObject);
            // The image is not on this device yet, so Yes is needed to download it before it is
            // used.
            Until(() => PopupManager.mainPopup.buttonYes.activeInHierarchy); // not on this device yet: download it
            UserInput.Click(PopupManager.mainPopup.buttonYes);
            Until(() => step.commands.OfType<Show2DImageCommand>().Any());
            Assert.Equal("pump.png", step.commands.OfType<Show2DImageCommand>().Single().image);
            var shown = Find("StepImage").transform.Find("Image").GetComponent<UnityEngine.UI.Image>();
            // The shown sprite is named after the file.
            Until(() => shown.gameObject.activeInHierarchy && shown.sprite?.name == "pump.png");

            Click("SaveDraft");
            Assert.Equal(TextManager.Translate("SUCCESS_SAVE_PROCEDURE"), Confirm());
            ProcedureInfo info = StatusHolder.instance.selectedProcedure;
            DorleniaAnimation saved = ProceduresParser.DeserializeProcedureByType(info.procedureFileName, Run(new ReadTextFileThread(info.localFilePath)).GetContent(), null);
            Assert.Equal("pump.png", saved.GetStepByUid(step.uid).commands.OfType<Show2DImageCommand>().Single().image);
        }

        [Fact]
        public void APublishTheServerRefusesLeavesTheProcedureADraft()
        {
            CreateProcedure();
            // With an expired token the server refuses the save.
            UserManager.instance.loggedUser.sessionToken = "expired";
            Click("Publish");
            Assert.Equal(TextManager.Translate("ERROR_SAVE_PROCEDURE"), Confirm());
            // Both the listed procedure info and the loaded animation must stay drafts.
            Assert.True(StatusHolder.instance.selectedProcedure.draft && Manager.anim.draft);
            Assert.NotNull(Find("DraftLabel"));
        }
    }
}
