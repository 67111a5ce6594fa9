/*
 * Lists the current solution lines in an EnhancedScroller, one Solution cell per entry of the
 * panel manager's Solutions array, with every cell sized to the prefab's height.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;

public class SolutionSelectionScroller : MonoBehaviour, IEnhancedScrollerDelegate
{
    [SerializeField] private Solution buttonPrefab;
    [SerializeField] private EnhancedScroller enhancedScroller;

    private void Awake()
    {
        enhancedScroller.Delegate = this;
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        Solution cellView = scroller.GetCellView(buttonPrefab) as Solution;

        var answer = QuestionsPanelManager.Instance.Solutions[dataIndex];

        cellView.Init(answer);

        return cellView;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return buttonPrefab.GetComponent<RectTransform>().sizeDelta.y;
    }

    /// <summary>
    /// Solutions is filled only by SetSolution; before that it is null.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        return QuestionsPanelManager.Instance.Solutions.Length;
    }

    /// <summary>
    /// The panel manager calls this after a short delay, once the solution text has been split.
    /// </summary>
    public void RefreshView()
    {
        enhancedScroller.ReloadData();
    }
}
