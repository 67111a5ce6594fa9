using System;
using System.Linq;
using Dalvatro;
using Dorlenia;
using Dorlenia.UI;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.Procedures
{
    /// <summary>Procedures browsed on the home scene's procedure page and played in the player scenes.</summary>
    public class ProceduresTests : Content.ContentTest
    {
        static void Until(Func<bool> condition) => Assert.True(EngineLoop.RunUntil(condition, 20));
        static void Click(string name) { Until(() => GameObject.Find(name) != null); UserInput.Click(GameObject.Find(name)); }
        static string Text(string name) => GameObject.Find(name)?.GetComponent<TMPro.TMP_Text>().text;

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
                Timed(new Button2DCommand { text = "Yes", executionMode = InteractiveCommand.ExecutionMode.OPTIONAL }, 11, 0f, 0.2f), Timed(new CheckActionSetBranchCommand { destinationStep = 3, actionDoneUids = { new CheckActionSetBranchCommand.ActionWithPriority { uid = 11 } } }, 12, 0.2f),
                Timed(new DefaultBranchCommand { destinationStep = 2 }, 13, 0.2f)));
            guide.steps.Add(Step(2, "Stop the pump", -1, Timed(new Show2DMessageCommand { message = "Stop the pump" }, 20)));
            guide.steps.Add(Step(3, "Check the valve", -1, Timed(new Show2DMessageCommand { message = "Check the valve" }, 30)));
            Remote("scenes/-2d-procedures-/Manuals_guide_1.xml", guide.Serialize());
            foreach (var (name, draft) in new[] { ("Cover guide", false), ("Valve guide", true) })
            {
                var other = new DorleniaAnimation { name = name, description = "", draft = draft, procedureType = ProcedureType.PROC_2D, modelGuid = "Manuals" };
                other.steps.Add(Step(0, DorleniaAnimation.BASESTEP_LABEL, -1));
                Remote($"scenes/-2d-procedures-/Manuals_{name[0]}_1.xml", other.Serialize());
            }
        }

        /// <summary>Home, the training menu and the model "Manuals" chosen, as the model list does.</summary>
        static ProcedureSelectionPage OpenProcedurePage()
        {
            SceneManager.LoadScene(Host.Scenes.HomeScene.Name);
            Click("Training");
            Until(() => StatusHolder.instance.IsPopulated() && !PopupManager.AnyPopupIsOpen());
            StatusHolder.instance.selectedModel = StatusHolder.instance.modelList.Single(m => m.displayName == "Manuals");
            ModelButtonScript.onModelSelected();
            var page = UnityEngine.Object.FindObjectOfType<ProcedureSelectionPage>();
            Until(() => page.GetComponentsInChildren<ProcedureButton>().Length > 0);
            return page;
        }

        static string[] Rows(ProcedureSelectionPage page) => page.GetComponentsInChildren<ProcedureButton>().Select(b => b.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text).ToArray();

        [Fact]
        public void TheProcedurePageListsPublishedProceduresAndFiltersThemByText()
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
            Until(() => UnityEngine.Object.FindObjectOfType<Spawnable2DButton>()?.command != null);
            UserInput.Click(UnityEngine.Object.FindObjectOfType<Spawnable2DButton>().gameObject);
            Until(() => Text("bottomText") == "Check the valve" && PopupManager.GetPopup("ProcedureEndPopup").IsOpen());
        }
    }
}
