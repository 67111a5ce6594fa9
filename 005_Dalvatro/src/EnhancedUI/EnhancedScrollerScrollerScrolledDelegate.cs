/*
 * Callback signature for scroll updates, carrying the scroller, a Vector2 value and the scroll
 * position.
 */
using UnityEngine;

namespace EnhancedUI
{
    namespace EnhancedScroller
    {
        public delegate void ScrollerScrolledDelegate(EnhancedScroller scroller, Vector2 val, float scrollPosition);
    }
}
