// The troubleshooting scene (TroubleShootingButton's scene): the questions panel with its numbered steps, the answers
// and the solutions, TroubleshootingManager, which opens its tree file in debug mode, and the main popup (the way home).
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class TroubleshootingScene
    {
        public const string Name = "Troubleshooting";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            Shared.Topbar();
            Transform prefabs = Ui.Panel("Prefabs", null, false).transform;
            var panels = Ui.Add<QuestionsPanelManager>("QuestionsPanel", null);
            panels.machineNameLabel = (TextMeshProUGUI)Ui.Text("MachineName", panels.transform);
            panels.numbersContainer = Ui.Panel("Numbers", panels.transform).transform;
            panels.numberPrefab = Ui.Add<QuestionNumber>("Number", prefabs);
            Ui.Set(panels.numberPrefab, "text", Ui.Text("Text", panels.numberPrefab.transform));
            panels.numberPrefab.image = panels.numberPrefab.gameObject.AddComponent<UIRoundRectangle>();

            panels.questionPanel = Ui.Panel("Question", panels.transform);
            panels.questionLabel = (TextMeshProUGUI)Ui.Text("QuestionText", panels.questionPanel.transform);
            panels.preview = Ui.Add<Image>("Preview", panels.questionPanel.transform);
            var answer = Ui.Add<AnswerButton>("Answer", prefabs);
            answer.answerLabel = (TextMeshProUGUI)Ui.Text("Text", answer.transform);
            UnityEventTools.AddPersistentListener(answer.gameObject.AddComponent<Button>().onClick, answer.OnClick);
            panels.answerScroller = Scroller<AnswerSelectionScroller>("Answers", panels.questionPanel.transform, answer);

            panels.solutionPanel = Ui.Panel("Solution", panels.transform, false);
            var solution = Ui.Add<Solution>("SolutionText", prefabs);
            solution.text = Ui.Text("Text", solution.transform);
            panels.solutionScroller = Scroller<SolutionSelectionScroller>("Solutions", panels.solutionPanel.transform, solution);

            Ui.Set(Ui.Add<TroubleshootingManager>("TroubleshootingManager", null), "questionsPanelManager", panels);
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
        }

        /// <summary>A list of cells: its scroll view, the EnhancedScroller and the delegate T that makes the cells from the prefab.</summary>
        static T Scroller<T>(string name, Transform parent, EnhancedScrollerCellView cellPrefab) where T : MonoBehaviour
        {
            GameObject view = Ui.Scroll(name, parent).gameObject;
            Ui.Set(view.AddComponent<T>(), "enhancedScroller", view.AddComponent<EnhancedScroller>());
            return Ui.Set(view.GetComponent<T>(), "buttonPrefab", cellPrefab);
        }
    }
}
