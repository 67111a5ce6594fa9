/*
 * Callback signature run with a cell view that is about to be recycled.
 */
namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void CellViewWillRecycleDelegate(EnhancedScrollerCellView cellView);
    }
}
