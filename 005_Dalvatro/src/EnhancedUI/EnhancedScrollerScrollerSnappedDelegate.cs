/*
 * Callback signature for a snap, with the scroller, cell index, data index and cell view.
 */
namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void ScrollerSnappedDelegate(EnhancedScroller scroller, int cellIndex, int dataIndex, EnhancedScrollerCellView cellView);
    }
}
