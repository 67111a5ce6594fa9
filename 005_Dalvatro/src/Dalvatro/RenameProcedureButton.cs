/*
 * Rename dialog for the selected procedure. Opening fills the shared input popup with the staged
 * name and description, or with the procedure's own when none are staged, and OK runs CheckName to
 * validate. A valid entry is not written to the procedure. It is staged in ProcedureUtilities,
 * marks the procedure dirty if it differs, and refreshes the caption, leaving the real change to
 * CheckAndUpdateProcedure at the next save. OnFailSave writes given name and description back onto
 * the procedure, the animation and the caption.
 */
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro {
    public class RenameProcedureButton : MonoBehaviour {

        [SerializeField]
        private ProcedureCaptionUI procedureCaptionUI;

        public void OnRenameClick()
        {
            PopupInstance popup = PopupManager.GetPopup("ProceduresInputFieldPopup");
            // CheckName is removed before it is added on each open, so repeated opens do not
            // stack handlers.
            popup.okAction -= CheckName;
            popup.okAction += CheckName;
            popup.Open("POPUP_PROCEDURE_NAME", PopupManager.PopupType.input, false);

            // ?? falls back only on null, so a staged empty string is shown as it is.
            string name = ProcedureUtilities.procedureNameNew ?? LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName;
            popup.SetInputFieldValue(name);

            SecondInputFieldPopup secondInputFieldPopup = popup.GetComponent<SecondInputFieldPopup>();
            if (secondInputFieldPopup != null) {
                string description = ProcedureUtilities.procedureDescNew ?? LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.description;
                secondInputFieldPopup.SetSecondInputFieldValue(description);
            }
        }

        /// <summary>
        /// Runs from the popup's OK. Both inputs are read and then cleared, so nothing typed
        /// lingers in the shared popup; OnRenameClick refills them on the next open.
        /// </summary>
        protected virtual void CheckName()
        {
            PopupInstance popup = PopupManager.GetPopup("ProceduresInputFieldPopup");
            // Get new name and set its inputfield to empty
            var newName = popup.getInputFieldValue();
            popup.SetInputFieldValue(string.Empty);

            // Empty string as default value in case no second input exists
            var newDescription = string.Empty;
            // When the popup has no second input, newDescription stays empty. The staged
            // description then becomes "", which CheckAndUpdateProcedure applies.
            var secondInputFieldPopup = popup.GetComponent<SecondInputFieldPopup>();
            if (secondInputFieldPopup != null) {
                newDescription = secondInputFieldPopup.GetSecondInputFieldValue();
                secondInputFieldPopup.SetSecondInputFieldValue(string.Empty);
            }

            // An empty name shows an error and stages nothing; the popup fields are already
            // cleared.
            if (string.IsNullOrEmpty(newName)) {
                PopupManager.mainPopup.Open("ERROR_PROCEDURE_NAME_EMPTY", PopupManager.PopupType.alert, false);
            } else if (newName != LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName && LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos.Exists(x => {
                return x.displayName == newName &&
                    (x != LazyCreateSingleton<StatusHolder>.instance.selectedProcedure || x.description == newDescription);
            })) {
                PopupManager.mainPopup.Open("ERROR_PROCEDURE_NAME_ALREADY_USED", PopupManager.PopupType.alert, false);
            } else {
                YesRename(newName, newDescription);
            }
        }

        protected virtual void YesRename(string newName, string newDescription)
        {
            // Dirty is set only when the input differs from the procedure's saved values, and it
            // is never cleared here. If an earlier rename already set it, retyping the originals
            // leaves it set.
            if (LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName != newName
                || LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.description != newDescription)
            {
                LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            }

            ProcedureUtilities.procedureNameNew = newName;
            ProcedureUtilities.procedureDescNew = newDescription;

            // Unity's bool check on the reference skips a caption that was never assigned or has
            // been destroyed.
            if (procedureCaptionUI)
            {
                procedureCaptionUI.RefreshCaptionUI(newName, newDescription);
            }
        }

        protected virtual void OnFailSave(string previousName, string previousDescription)
        {
            // Restores the given values on both the procedure info and the animation, so the two
            // stay in agreement.
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName = previousName;
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.description = previousDescription;
            SingleAccessPoint<ProcedureManager>.instance.anim.name = previousName;
            SingleAccessPoint<ProcedureManager>.instance.anim.description = previousDescription;
            if (procedureCaptionUI)
            {
                procedureCaptionUI.RefreshCaptionUI();
            }
        }

        protected virtual void NoRename()
        {
        }
    }
}
