using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Datasheets
{
    /// <summary>Datasheets of a procedure with a checklist, on the home scene's datasheet page in the Maintenance menu.</summary>
    public class DatasheetsTests : Content.ContentTest
    {

        public DatasheetsTests()
        {
            // The base constructor has already logged in, so these rights take effect only through
            // the new login in SignIn.
            SignIn(supervisor: true);
            Publish();
        }

        void SignIn(bool supervisor)
        {
            // Unlike the base user, this one has the checklist flag and the chosen supervisor
            // flag.
            File.WriteAllText(Path.Combine(data, "users.json"), "[{\"user\":\"ann\",\"password\":\"secret\",\"company\":\"company\",\"client_id\":1,\"key\":\"ann\"," +
                $"\"expiry\":\"2030-12-31\",\"key_access\":\"editor\",\"max_models\":10,\"checklist\":true,\"supervisor\":{(supervisor ? "true" : "false")}}}]");
            UserManager.instance.loggedUser.sessionExpireTime = 0; // a new session, which takes the user's rights
            Assert.True(Run(new LoginRequest("ann", "secret")).success);
        }

        /// <summary>The scene "Pump" (ContentTest.PublishScene) whose procedure "Check" (id 7 in the procedures database) has a
        /// checklist; the header page of its template asks for the serial number and the site, and the database keeps them
        /// as the procedure's datasheet form.</summary>
        void Publish()
        {
            PublishScene();
            var check = new DorleniaAnimation { name = "Check" };
            check.steps.Add(new DorleniaStep { uid = 0, name = DorleniaAnimation.BASESTEP_LABEL, nextStepUid = 1 });
            // checklistUid 0 points the step at the header page, whose uid is 0.
            check.steps.Add(new DorleniaStep { uid = 1, name = "Step 1", checklistUid = 0 });
            Remote("scenes/Pump/proc_check.xml", check.Serialize());
            var header = new ChecklistPage { uid = 0 };
            foreach (string field in new[] { "Serial", "Site" })
                header.elements.Add(new TableRowElement { cells = { new ChecklistTableCell_Label { key = field + "Label", text = field }, new ChecklistTableCell_Input { key = field.ToLower(), inputType = CellInputType.TEXT } } });
            var checklist = new ProcedureChecklist { pages = { header } };
            // The template's path holds the scene, the procedure file name without extension, and
            // the version "0.0.0".
            Remote("folders/datasheet/Pump/proc_check/0.0.0/template/index.xml", checklist.Serialize());
            // The form is built from the same checklist and version by the code's own method, so
            // the database matches the template.
            string form = JsonUtility.ToJson(ChecklistManager.GetFormFromChecklistTemplate(checklist, "0.0.0"));
            // Both ids are 7, and the tests look the procedure up by databaseId 7.
            Remote("procedures.json", "[{\"id\":7,\"sceneId\":1,\"data\":{\"displayName\":\"Check\",\"databaseId\":7,\"fileName\":\"proc_check.xml\"," +
                $"\"sceneName\":\"Pump\",\"hasChecklist\":true,\"checklist\":{form}}}}}]");
        }

        /// <summary>Home, the Maintenance menu, the model chosen as the model list does and the procedure opened.</summary>
        static DatasheetSelectionPage OpenDatasheetPage()
        {
            // The home scene is loaded only when it is not already active, as after a reset.
            if (SceneManager.GetActiveScene().name != Host.Scenes.HomeScene.Name) SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Maintenance");
            // The catalogue must be populated and its popups closed before a model is chosen.
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "pump");
            ModelButtonScript.onModelSelected();
            Click("Open");
            // The found-count text is filled in only once the page has its list.
            Until(() => GameObject.Find("DatasheetSelection") != null && !PopupManager.AnyPopupIsOpen() && !string.IsNullOrEmpty(Text("DatasheetsFound")));
            return UnityEngine.Object.FindObjectOfType<DatasheetSelectionPage>();
        }

        static string[] Rows(DatasheetSelectionPage page) => page.GetComponentsInChildren<DatasheetButton>().Select(b => b.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text).ToArray();

        /// <summary>The form opened with the page's create button, filled in and confirmed.</summary>
        static void Create(params string[] values)
        {
            Click("CreateDatasheet");
            EngineLoop.Frame(); // the fields of the last form go at the end of the frame
            Assert.Contains(UserInput.List(), line => line.StartsWith("Value#2 ")); // the user's list names the form's second field so
            // The fields are typed as Value#1, Value#2 in form order: serial, then site.
            for (int i = 0; i < values.Length; i++) UserInput.Type(UserInput.Find($"Value#{i + 1}"), values[i]);
            Click("Confirm");
        }

        /// <summary>
        /// A missing file means no datasheet has been created.
        /// </summary>
        JsonNode[] Sheets() => File.Exists(Path.Combine(data, "datasheets.json")) ? JsonNode.Parse(File.ReadAllText(Path.Combine(data, "datasheets.json"))).AsArray().ToArray() : new JsonNode[0];

        [Fact]
        public void ASupervisorCreatesADatasheetFromTheFormAndTheSameValuesAreRefused()
        {
            var page = OpenDatasheetPage();
            Assert.Equal(new[] { "ann" }, ChecklistPlayer.supervisors); // as the sync lists them
            Assert.Empty(Rows(page));
            Create("SN-1", "Milan");
            Until(() => Rows(page).Length == 1);
            // A row title is "Label: value" per field, joined by newlines.
            Assert.Equal("Serial: SN-1\nSite: Milan", Rows(page)[0]);
            JsonNode sheet = Assert.Single(Sheets());
            Assert.Equal((7, "ready", "Pump/proc_check", "SN-1"), ((int)sheet["procedure_id"], (string)sheet["status"], (string)sheet["path"], (string)sheet["metadata"]["parameter"][0]["value"]));

            // The same values again are refused, and neither the server nor the page gains a row.
            Create("SN-1", "Milan");
            Until(() => PopupManager.mainPopup.IsOpen() && Text("Message") == TextManager.Translate("ERROR_CREATE_DATASHEET_DUPLICATED"));
            Assert.Single(Sheets());
            Assert.Single(Rows(page));
        }

        [Fact]
        public void APlayedDatasheetAndChangedStatusesAreSentAndTheNextStartListsTheServersOpenDatasheets()
        {
            var page = OpenDatasheetPage();
            Create("SN-1", "Milan");
            Until(() => Rows(page).Length == 1);
            Create("SN-2", "Turin");
            Until(() => Rows(page).Length == 2);
            // The filter ignores case: "turin" matches "Turin".
            UserInput.Type(page.datasheetsFilterInputText.gameObject, "turin");
            Assert.Equal(new[] { "Serial: SN-2\nSite: Turin" }, Rows(page));
            Click("Open"); // played, then left: in progress, with its progress file on the server
            Until(() => ProcedureManager.instanceIsValid && ProcedureManager.instance.engine?.isReady == true);
            Click("HomeButton");
            Until(() => SceneManager.GetActiveScene().name == Host.Scenes.HomeScene.Name);
            ProcedureInfo procedure = StatusHolder.instance.modelList.SelectMany(m => m.procedureInfos).Single(p => p.databaseId == 7);
            DatasheetData milan = procedure.datasheets.Single(d => d.metadata.parameter[0].value == "SN-1"), turin = procedure.datasheets.Single(d => d != milan);
            // The progress file's name is derived from the datasheet's uid.
            string progress = Path.Combine(data, "folders/datasheet/Pump/proc_check", procedure.GetLocalProgressFileName(turin.uid));
            Until(() => File.Exists(progress));
            // Milan is untouched and still ready. Turin was opened and left, so it is in progress.
            Assert.Equal(new[] { "ready", "in_progress" }, Sheets().Select(s => (string)s["status"]));

            (milan.status, turin.status) = (ExecutionStatus.to_sign, ExecutionStatus.completed); // as the checklist leaves them
            Assert.True(Run(new RemoteDatasheetUpdate(procedure, milan, true)).success);
            Assert.True(Run(new RemoteDatasheetUpdate(procedure, turin, true)).success);
            Assert.Equal((ExecutionStatus.to_sign, "to_sign"), (milan.remoteStatus, milan.metadata.request.Single().status));
            Assert.Equal(new[] { "to_sign", "completed" }, Sheets().Select(s => (string)s["status"]));
            // Once Turin is completed, its progress file is gone from the server.
            Assert.False(File.Exists(progress));

            EngineLoop.Reset(); // the next start syncs the datasheets the server keeps open
            // A new login after the reset, as at a start.
            Run(new LoginRequest("ann", "secret"));
            page = OpenDatasheetPage();
            // An empty filter lists every row. Only Milan, still to sign, is kept open, and
            // completed Turin is not.
            UserInput.Type(page.datasheetsFilterInputText.gameObject, "");
            Assert.Equal(new[] { "Serial: SN-1\nSite: Milan" }, Rows(page));
            Assert.Equal(TextManager.Translate("TOSIGN_CHIP"), Text("ChipText"));
        }

        [Fact]
        public void OnlySupervisorsCreateDatasheetsAndOpenThoseToValidate()
        {
            // The new login without supervisor rights removes the create button.
            SignIn(supervisor: false);
            var page = OpenDatasheetPage();
            Assert.Null(GameObject.Find("CreateDatasheet"));
            Assert.Empty(Rows(page));
            // A datasheet waiting for validation is written straight to the server, then fetched
            // with refresh.
            Remote("datasheets.json", "[{\"uid\":\"a1\",\"procedure_id\":7,\"version\":\"0.0.0\",\"status\":\"to_validate\",\"creation_date\":1700000000," +
                "\"metadata\":{\"parameter\":[{\"key\":\"serial\",\"value\":\"SN-9\"},{\"key\":\"site\",\"value\":\"Rome\"}],\"progress\":50,\"language\":\"en\"}}]");
            Click("RefreshDatasheets");
            Until(() => Rows(page).Length == 1 && !PopupManager.AnyPopupIsOpen());
            Assert.Equal("Serial: SN-9\nSite: Rome", Rows(page)[0]);
            // Listed, but a non-supervisor cannot open it.
            Assert.False(page.GetComponentInChildren<DatasheetButton>().transform.Find("Open").GetComponent<UnityEngine.UI.Button>().interactable);
        }

        [Fact]
        public void ANewDatasheetNeedsTheConnectionAndAServerWithTheDatasheetsApi()
        {
            var page = OpenDatasheetPage();
            Create("SN-1", "Milan");
            Until(() => Rows(page).Length == 1);
            UserManager.instance.offlineMode = true; // as the connection poll finds it
            ConnectionManager.onConnectionChange();
            Assert.False(GameObject.Find("CreateDatasheet").GetComponent<UnityEngine.UI.Button>().interactable);

            UserManager.instance.offlineMode = false;
            ConnectionManager.onConnectionChange();
            // Below the 2.4.4 set in the base constructor, creation is refused with the
            // "unavailable" error.
            Installer.availableVersionData.API_version = "2.4.3";
            Create("SN-2", "Turin");
            Until(() => PopupManager.mainPopup.IsOpen() && Text("Message") == TextManager.Translate("ERROR_CREATE_DATASHEET_UNAVAILABLE"));
            // The refused attempt adds nothing on the server or on the page.
            Assert.Single(Sheets());
            Assert.Single(Rows(page));
        }
    }
}
