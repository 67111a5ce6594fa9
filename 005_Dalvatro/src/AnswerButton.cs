/*
 * A scroller cell that shows one answer's title. It keeps the answer's next node and, when
 * clicked, passes itself and that node to the callback given in Init.
 */
using System;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia.Troubleshooter;

public class AnswerButton : EnhancedScrollerCellView
{
    public TextMeshProUGUI answerLabel;

    private Node _nextNode;
    private Action<AnswerButton, Node> _clickCallback;

    public virtual void Init(Answer answer, Action<AnswerButton, Node> clickCallback)
    {
        _nextNode = answer.nextNode;

        answerLabel.text = answer.title;
        _clickCallback = clickCallback;

        RefreshCellView();
    }

    public virtual void OnClick()
    {
        // Before Init there is no callback, so a click does nothing.
        _clickCallback?.Invoke(this, _nextNode);
    }
}
