/*
 * Coroutine step that completes once a popup, given directly or by guid, is closed.
 */
using System.Collections;

namespace Dorlenia.UI {
    public class WaitPopupClose : BaseCoroutine {
        PopupInstance popup;

        public WaitPopupClose(PopupInstance popupInstance){
            popup = popupInstance;
        }

        public WaitPopupClose(string popupGuid = null) {
            popup = PopupManager.GetPopup(popupGuid);
        }

        public override IEnumerator MainCoroutine() {
            // IsOpen stays true during the fade-out, so this finishes only after JustClosed.
            while(popup.IsOpen()) {
                yield return null;
            }
            CallCompletedWithSuccess();
        }
    }
}
