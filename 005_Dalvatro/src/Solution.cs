/*
 * A scroller cell that shows one solution line, set through Init.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;

public class Solution : EnhancedScrollerCellView
{
    public TMP_Text text;

    public void Init(string solution)
    {
        text.text = solution;
        RefreshCellView();
    }
}
