/*
 * Drives the troubleshooting screens. ShowQuestions shows a question node, rebuilds the row of
 * step numbers and fills the answer scroller. A chosen answer goes through SaveNextNode and then
 * GoToNextNodePanel, which shows either the next question or, for a solution node, its solution
 * lines. questionsData holds the path of question panels, with the current panel last, and
 * clicking an earlier step number cuts the path back to that step.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FrameS;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorlenia;
using Dalvatro;
using Dorlenia.Troubleshooter;

public class QuestionsPanelManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the scrollers read panel data through it when they build cells.
    /// </summary>
    public static QuestionsPanelManager Instance;

    public TextMeshProUGUI machineNameLabel;
    public Transform numbersContainer;
    public QuestionNumber numberPrefab;
    public TextMeshProUGUI questionLabel;
    public Image preview;

    public GameObject questionPanel;
    public GameObject solutionPanel;

    public Sprite defaultSprite;

    public AnswerSelectionScroller answerScroller;
    public SolutionSelectionScroller solutionScroller;
    
	protected ModelData _model;

    protected List<QuestionNumber> questionNumbers = new List<QuestionNumber>();
    protected List<QuestionsPanelData> questionsData = new List<QuestionsPanelData>();
    protected QuestionsPanelData nextPanelData;

    public bool IsNextPanelDataSetted { get { return nextPanelData != null; } }

    public QuestionsPanelData CurrentPanelData { get { return questionsData[questionsData.Count - 1]; } }

    protected string[] solutions;

    public string[] Solutions { get { return solutions; } }

    protected Sprite sprite;
    protected ConditionalReadTextureCoroutine iconLoader;

    private void Awake()
    {
        Instance = this;
    }

    public virtual void ShowQuestions(QuestionsPanelData data)
    {
        ClearAll();

        Debug.Log(data.node.nodeType);

        questionsData.Add(data);

        _model = data.model;

        machineNameLabel.text = data.model.displayName;

        preview.sprite = defaultSprite;
        LoadIcon(data.model);

        QuestionNumber number;

        // Each of the nodeTreeDepth earlier steps gets a clickable number. Clicking number i+1
        // takes questionsData[i], removes it and every later entry, and shows it again, which adds
        // it back; with path A,B,C, number 1 leaves only A.
        for (int i = 0; i < data.nodeTreeDepth; i++)
        {
            number = Instantiate(numberPrefab, numbersContainer);
            number.SetStep(i + 1);
            number.SetSelected(false);

            questionNumbers.Add(number);

            // Copies i so each listener keeps its own index instead of the loop variable's last
            // value.
            int index = i;

            number.gameObject.AddComponent<Button>().onClick.AddListener(() =>
            {
                questionPanel.SetActive(true);
                solutionPanel.SetActive(false);
                QuestionsPanelData target = questionsData[index];
                questionsData.RemoveRange(index, questionsData.Count - index);

                ShowQuestions(target);
            });
        }

        number = Instantiate(numberPrefab, numbersContainer);
        number.SetStep(questionNumbers.Count + 1);
        number.SetSelected(true);

        questionNumbers.Add(number);

        questionLabel.text = data.node.title;

        // The answer scroller is shown only for a node with at least one answer.
        bool showAnswers = CurrentPanelData != null && CurrentPanelData.node != null && CurrentPanelData.node.answers != null && CurrentPanelData.node.answers.Length > 0;

        answerScroller.gameObject.SetActive(showAnswers);

        if (showAnswers)
        {
            StartCoroutine(RefreshAnswerScroller());
        }
    }

    /// <summary>
    /// Reloads after a 0.1-second wait, so the scroller that was just activated is rebuilt a moment
    /// later.
    /// </summary>
    protected IEnumerator RefreshAnswerScroller()
    {
        yield return new WaitForSeconds(0.1f);

        answerScroller.RefreshView();
    }

    public void SaveNextNode(Node nextNode)
    {
        // Depth is the number of step numbers on the current panel, current step included. From
        // the root, which has one number, the next panel gets depth 1 and shows numbers 1 and 2.
        nextPanelData = new QuestionsPanelData()
        {
            model = _model,
            node = nextNode,
            nodeTreeDepth = questionNumbers.Count
        };
    }

    public void GoToNextNodePanel()
    {
        // Needs SaveNextNode first. Node types other than QUESTION and SOLUTION do nothing.
        switch (nextPanelData.node.nodeType)
        {
            case NodeType.QUESTION:
                ShowQuestions(nextPanelData);
                break;
            case NodeType.SOLUTION:
                ShowResponse(nextPanelData);
                break;
        }
    }

    /// <summary>
    /// A solution is not added to questionsData, so the step numbers stay as they are, and clicking
    /// one reopens the question panel.
    /// </summary>
    public void ShowResponse(QuestionsPanelData data)
    {
        Debug.Log("RESPONSE");

        questionPanel.SetActive(false);
        solutionPanel.SetActive(true);

        SetSolution(data.node.title);
    }

    public virtual void SetSolution(string text)
    {
        // Each tab-separated part becomes one scroller row; text without tabs gives a single row.
        solutions = text.Split('\t');

        bool showAnswers = solutions != null && solutions.Length > 0;

        solutionScroller.gameObject.SetActive(showAnswers);

        if (showAnswers)
        {
            StartCoroutine(RefreshSolutionScroller());
        }
    }

    protected IEnumerator RefreshSolutionScroller()
    {
        yield return new WaitForSeconds(0.1f);

        solutionScroller.RefreshView();
    }

    /// <summary>
    /// Only the step numbers and scrollers are reset; questionsData is kept because it holds the
    /// path.
    /// </summary>
    protected virtual void ClearAll()
    {
        questionNumbers.Clear();

        for (int i = numbersContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(numbersContainer.GetChild(i).gameObject);
        }

        answerScroller.gameObject.SetActive(false);
        solutionScroller.gameObject.SetActive(false);
    }

    protected void LoadIcon(ModelData modelData)
    {
        // Frees the previous thumbnail's sprite and its texture before loading the next one.
        if (sprite != null)
        {
            if (sprite.texture != null)
            {
                Destroy(sprite.texture);
            }
            
            Destroy(sprite);
            sprite = null;
        }

        string iconPath = Path.Combine(GenericSettings<Configuration>.instance.persistentBundlePath, modelData.thumbFileName);

        iconLoader = new ConditionalReadTextureCoroutine(iconPath);
        iconLoader.successEvent += SetTextureIcon;
        iconLoader.endEvent += () =>
        {
            iconLoader = null;
        };

        iconLoader.Run();
    }

    /// <summary>
    /// Runs when loading succeeds. If no texture comes back, the preview keeps the defaultSprite
    /// set in ShowQuestions.
    /// </summary>
    protected void SetTextureIcon()
    {
        Texture2D texture = iconLoader.GetContent();

        if (texture != null)
        {
            sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
        }

        if (sprite != null)
        {
            preview.sprite = sprite;
        }
    }
}

/// <summary>
/// One panel on the path: the model, the node to show and how many earlier steps lead to it.
/// </summary>
public class QuestionsPanelData
{
    public ModelData model;
    public Node node;
    public int nodeTreeDepth;
}
