/*
 * Handles the editor's back button. When the selected procedure has unsaved edits, it asks through
 * the main popup whether to save; otherwise it goes straight home and keeps the selection. A yes
 * answer checks and updates the procedure against the current animation, then saves it. A no
 * answer goes home without saving.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class BackButtonEditor : MonoBehaviour
    {
        public void OnClick()
        {
            if (LazyCreateSingleton<StatusHolder>.instance.procedureDirty)
            {
                PopupManager.mainPopup.yesAction += OnYes;
                PopupManager.mainPopup.noAction += OnNo;
                PopupManager.mainPopup.Open("ASK_SAVE_PROCEDURE_ON_BACK", PopupManager.PopupType.multiple, false);
            }
            else
            {
                OnNo();
            }
        }

        protected virtual void OnYes()
        {
            ProcedureUtilities.CheckAndUpdateProcedure(
                LazyCreateSingleton<StatusHolder>.instance.selectedProcedure,
                SingleAccessPoint<ProcedureManager>.instance.anim);
            // Going home is passed as the last argument of the save call instead of being called
            // here, so navigation is left to the save routine.
            ProcedureUtilities.SaveProcedure(SingleAccessPoint<ProcedureManager>.instance.procedureUploader,
                LazyCreateSingleton<StatusHolder>.instance.selectedProcedure,
                SingleAccessPoint<ProcedureManager>.instance.anim,
                GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection);
        }

        protected virtual void OnNo()
        {
            GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection();
        }
    }
}
