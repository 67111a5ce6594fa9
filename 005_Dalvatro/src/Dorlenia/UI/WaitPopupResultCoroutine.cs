using System.Collections;
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Yields once the popup reports an answer; GetContent returns that answer, and stays closed if
    /// no answer ever came.
    /// </summary>
    public class WaitPopupResultCoroutine : BaseCoroutine, CoroutineProvider<PopupManager.PopupEventType>
    {
        PopupInstance popup;
        PopupManager.PopupEventType result = PopupManager.PopupEventType.closed;
        bool waiting;

        public WaitPopupResultCoroutine(PopupInstance popupInstance)
        {
            popup = popupInstance;
        }

        public WaitPopupResultCoroutine(string popupGuid=null)
        {
            // A null guid is passed straight through; whatever GetPopup returns for it must be
            // non-null, or the subscriptions in MainCoroutine throw.
            popup = PopupManager.GetPopup(popupGuid);
        }

        void PopupEventFired(PopupManager.PopupEventType popupEventType)
        {
            result = popupEventType;
            waiting = false;
        }

        public PopupManager.PopupEventType GetContent()
        {
            return result;
        }
        public void FreeContent()
        {
        }
       
        public override IEnumerator MainCoroutine()
        {
            // Set at start rather than in the constructor, so an answer that arrives before the
            // coroutine runs is reset and the wait never ends.
            waiting = true;
            // Added when the wait starts, as the popup clears its button handlers on every Close.
            popup.yesAction += () => { PopupEventFired(PopupManager.PopupEventType.yes); };
            popup.noAction += () => { PopupEventFired(PopupManager.PopupEventType.no); };
            popup.okAction += () => { PopupEventFired(PopupManager.PopupEventType.ok); };
            popup.deleteAction += () => { PopupEventFired(PopupManager.PopupEventType.delete); };
            // Polls once per frame; completion is seen on the frame after the popup event fires.
            yield return new WaitWhile(() => waiting);

            CallCompletedWithSuccess();
        }
    }
}
