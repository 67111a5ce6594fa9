/*
 * Collects feedback on the current procedure through an input popup and passes it to
 * FeedbackQueue. A click opens the popup in end mode when the engine is at the procedure end. End
 * mode changes the texts, records step -1 instead of the current step index, and changes the
 * confirmation button. OK stays disabled until the input is non-empty. CheckInput checks again,
 * then either shows an alert that reopens the popup or enqueues the message and shows a
 * confirmation that closes itself after 5 seconds.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    using FrameS;

    public class FeedbackButton : MonoBehaviour
    {
        [SerializeField]
        private AbstractDorleniaButton feedbackButton = null;

        private string FEEDBACK_POPUP_ID = "FeedbackInputPanel";
        private string FEEDBACK_SENT_POPUP_ID = "FeedbackSentPanel";

        /// <summary>
        /// Set when the popup opens and read later by CheckInput, so it carries the mode across the
        /// popup's lifetime.
        /// </summary>
        private bool last = false;

        void Start()
        {
            feedbackButton.AddOnClickListener(OnClickFeedback);
        }

        void OnDestroy()
        {
            feedbackButton.RemoveOnClickListener(OnClickFeedback);
        }

        public void OpenFeedbackPopup(bool last = false)
        {
            PopupInstance feedbackPopup = PopupManager.GetPopup(FEEDBACK_POPUP_ID);
            
            this.last = last;
            
            // Clears the text left from a previous use before the popup is reopened.
            feedbackPopup.SetInputFieldValue(string.Empty);
            feedbackPopup.SetInputValueChangedAction(OnValueChange);

            AbstractButton btn;
            // Starts disabled; OnValueChange enables it once text is typed.
            if (feedbackPopup.buttonOk.TryGetComponent(out btn))
            {
                btn.SetInteractable(false);
            }

            feedbackPopup.okAction += CheckInput;
            feedbackPopup.Open(last ? "PLAY_FEEDBACK_MESSAGE_END" : "PLAY_FEEDBACK_MESSAGE", PopupManager.PopupType.input, false, true);
            
            feedbackPopup.SetCaption(last ? "PLAY_FEEDBACK_TITLE_END" : "PLAY_FEEDBACK_TITLE");
            feedbackPopup.SetButtonText(PopupManager.PopupEventType.ok, "SEND");
        }

        void OnClickFeedback()
        {
            OpenFeedbackPopup(SingleAccessPoint<ProcedureManager>.instance.engine.atProcedureEnd);
        }

        private void CheckInput()
        {
            string message = PopupManager.GetPopup(FEEDBACK_POPUP_ID).getInputFieldValue();
            if (string.IsNullOrEmpty(message))
            {
                // Dismissing the empty-input alert runs OnClickFeedback, which reopens the
                // feedback popup.
                PopupManager.mainPopup.okAction += OnClickFeedback;
                PopupManager.mainPopup.Open("PLAY_FEEDBACK_EMPTY", PopupManager.PopupType.alert);
            } 
            else
            {
                AnimationEngine engine = SingleAccessPoint<ProcedureManager>.instance.engine;
                int stepIndex = engine.curStep.index;
                // Step -1 marks feedback on the procedure as a whole; otherwise the current step
                // index is recorded.
                LazyCreateSingleton<FeedbackQueue>.instance.EnqueueFeedback(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, message, last ? -1 : stepIndex);
                
                PopupInstance feedbackSentPopup = PopupManager.GetPopup(FEEDBACK_SENT_POPUP_ID);
                feedbackSentPopup.SetButtonText(PopupManager.PopupEventType.ok, last ? "BACK" : "OK");
                // Offline, the message says the feedback is queued rather than sent.
                feedbackSentPopup.Open(UserManager.instance.offlineMode ? "PLAY_FEEDBACK_QUEUE_MESSAGE" : "PLAY_FEEDBACK_SENT_MESSAGE", PopupManager.PopupType.alert, false, !last);
                feedbackSentPopup.SetAutoClose(5f);
            }
        }

        private void OnValueChange(string input)
        {
            AbstractButton btn;
            if (PopupManager.GetPopup(FEEDBACK_POPUP_ID).buttonOk.TryGetComponent(out btn))
            {
                // Null or empty input disables OK.
                btn.SetInteractable(!string.IsNullOrEmpty(input));
            }
        }
    }
}
