/*
 * Callback signature for when a scroller cell view changes visibility.
 */
namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void CellViewVisibilityChangedDelegate(EnhancedScrollerCellView cellView);
    }
}
