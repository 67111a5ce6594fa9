/*
 * Feeds the answers of the current question node into an EnhancedScroller, one AnswerButton cell
 * per answer. Each cell is wired back to OnButtonSelected, which records the chosen node on the
 * panel manager and then moves on to it.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using Dorlenia.Troubleshooter;

public class AnswerSelectionScroller : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField] private AnswerButton buttonPrefab;
    [SerializeField] protected EnhancedScroller enhancedScroller;

    private void Awake()
    {
        enhancedScroller.Delegate = this;
    }

    /// <summary>
    /// Order matters here: GoToNextNodePanel reads the panel data that SaveNextNode has just built.
    /// </summary>
    public virtual void OnButtonSelected(AnswerButton selectedButton, Node nextNode)
    {
        QuestionsPanelManager.Instance.SaveNextNode(nextNode);
        QuestionsPanelManager.Instance.GoToNextNodePanel();
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        AnswerButton cellView = scroller.GetCellView(buttonPrefab) as AnswerButton;

        Answer answer = QuestionsPanelManager.Instance.CurrentPanelData.node.answers[dataIndex];

        cellView.Init(answer, OnButtonSelected);

        return cellView;
    }

    /// <summary>
    /// Every cell gets the prefab's RectTransform height, so all rows are the same size.
    /// </summary>
    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return buttonPrefab.GetComponent<RectTransform>().sizeDelta.y;
    }

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return QuestionsPanelManager.Instance.CurrentPanelData.node.answers.Length;
    }

    public virtual void RefreshView()
    {
        enhancedScroller.ReloadData();
    }
}
