/*
 * Saves the selected procedure as draft or not, depending on saveAsDraft. The draft flag is set on
 * both the ProcedureInfo and the animation, and staged rename data is applied, before
 * ProcedureUtilities.SaveProcedure runs. On success, the EditorManager's draft text is refreshed.
 * On failure, the previous draft flag is restored on both objects and the draft text is refreshed.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class SaveProcedureButton : MonoBehaviour
    {
        [SerializeField]
        private bool saveAsDraft;

        public void OnSaveProcedureClick()
        {
            // Only the draft flag is captured for rollback in Failure.
            bool oldStatus = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.draft;
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.draft = saveAsDraft;
            SingleAccessPoint<ProcedureManager>.instance.anim.draft = saveAsDraft;
            ProcedureUtilities.CheckAndUpdateProcedure(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, SingleAccessPoint<ProcedureManager>.instance.anim);

            ProcedureUtilities.SaveProcedure(SingleAccessPoint<ProcedureManager>.instance.procedureUploader, LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, SingleAccessPoint<ProcedureManager>.instance.anim, SingleAccessPoint<EditorManager>.instance.SetDraftProcedureText, () =>
            {
                Failure(oldStatus);
            });
        }

        private void Failure(bool isDraft)
        {
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.draft = isDraft;
            SingleAccessPoint<ProcedureManager>.instance.anim.draft = isDraft;
            SingleAccessPoint<EditorManager>.instance.SetDraftProcedureText();
        }
    }
}
