/*
 * In debug mode, starts the troubleshooter from a bundled JSON tree. The root node is parsed,
 * paired with the selected model and shown as the first question; otherwise Start does nothing.
 */
using UnityEngine;
using Newtonsoft;
using Dalvatro;
using Dorlenia;
using Dorlenia.Troubleshooter;

public class TroubleshootingManager : MonoBehaviour
{
    [SerializeField] private bool isDebug;
    [SerializeField] private TextAsset testJSON;
    [SerializeField] private QuestionsPanelManager questionsPanelManager;

    private QuestionsPanelData questionsData;

    private void Start()
    {
        if (isDebug)
        {
            var loadJsonObj = JsonUtility.FromJson<Node>(testJSON.text);

            // Depth 0 means the root panel shows only its own selected step number.
            questionsData = new QuestionsPanelData()
            {
                model = LazyCreateSingleton<StatusHolder>.instance.selectedModel,
                node = loadJsonObj,
                nodeTreeDepth = 0
            };

            questionsPanelManager.ShowQuestions(questionsData);
        }
    }
}
