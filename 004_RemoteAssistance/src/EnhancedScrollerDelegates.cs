/*
 * Delegate signatures for scroller callbacks: a cell view about to be recycled or changing
 * visibility, snapping onto a cell, tweening or scrolling starting and stopping, and each scroll
 * with its position.
 */
using UnityEngine;


namespace RemoteAssistance
{
    public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
    public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);
    public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex, EnhancedScrollerCellView cellView);
    public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening);
    public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);
    public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
}
