/*
 * Adds ScrollToPos to ScrollRect, which sets normalized scroll positions at the end of the frame
 * through a coroutine run on the scroller itself.
 */
using System.Collections;
using UnityEngine.UI;

namespace Dorlenia.UI {
    public static class ScrollRectExtension {
        static IEnumerator ScrollToPosCoroutine(ScrollRect scroller, float horizontalPos, float verticalPos) {
            // The positions are applied at the end of the frame, after this frame's layout has
            // been built.
            yield return new UnityEngine.WaitForEndOfFrame();
            bool active = scroller.gameObject.activeSelf;
            // The object is activated while the positions are set, then restored to its earlier
            // active state.
            scroller.gameObject.SetActive(true);
            if(scroller.horizontal) {
                scroller.horizontalNormalizedPosition = horizontalPos;
            }
            if(scroller.vertical) {
                scroller.verticalNormalizedPosition = verticalPos;
            }
            scroller.gameObject.SetActive(active);
        }

        public static void ScrollToPos(this ScrollRect scroller, float horizontalPos, float verticalPos) {
            // Unity won't start a coroutine on an inactive object, so the scroller must be active
            // here.
            scroller.StartCoroutine(ScrollToPosCoroutine(scroller, horizontalPos, verticalPos));
        }
    }
}
