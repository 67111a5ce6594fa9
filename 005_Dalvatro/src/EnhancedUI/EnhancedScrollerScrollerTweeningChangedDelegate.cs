/*
 * Callback signature for when tweening starts or stops, with a flag for the new state.
 */
namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void ScrollerTweeningChangedDelegate(EnhancedScroller scroller, bool tweening);
    }
}
