/*
 * A popup variant that hides its feedback button and spacer when feedback cannot be tied to the
 * selected procedure, that is, for 2D procedures and for procedures whose databaseId is still
 * ID_NOT_INITIALIZED. With no procedure selected, feedback stays permitted. The check runs on
 * every enable, so it follows the selection at the moment the popup is shown.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    using FrameS;

    public class FeedbackPopup : PopupInstanceTMPro
    {
        [Header("Feedback area")]
        public GameObject feedbackSpacer = null;
        public GameObject feedbackButton = null;

        private void OnEnable()
        {
            bool feedbackPermitted = true;
            ProcedureInfo proc = StatusHolder.instance.selectedProcedure;
            if (proc != null) {
                if (proc.procedureType == ProcedureType.PROC_2D)
                {
                    feedbackPermitted = false;
                } else if (proc.databaseId == ProcedureInfo.ID_NOT_INITIALIZED)
                {
                    feedbackPermitted = false;
                }
            }

            if (feedbackSpacer != null)
            {
                feedbackSpacer.SetActive(feedbackPermitted);
            }
            if (feedbackButton != null)
            {
                feedbackButton.SetActive(feedbackPermitted);
            }
        }
    }
}
