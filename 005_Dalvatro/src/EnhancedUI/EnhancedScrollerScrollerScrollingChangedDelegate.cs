/*
 * Callback signature for when scrolling starts or stops, with a flag for the new state.
 */
namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void ScrollerScrollingChangedDelegate(EnhancedScroller scroller, bool scrolling);
    }
}
