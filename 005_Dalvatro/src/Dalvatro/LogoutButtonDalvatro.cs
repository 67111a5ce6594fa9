/*
 * Extends the base logout. When an editor is active, it first asks whether to save an unsaved
 * procedure. Before logging out it loads pending checklist state and returns the coroutine that
 * sends pending data. After logging out it closes the remote assistance websocket and the open
 * session, destroys the persistent object and returns to login.
 */
using FrameS;
using UnityEngine;
using Dorlenia;
using Dorlenia.Services;
using static Dorlenia.BaseCoroutine;
using Dorlenia.UI;

namespace Dalvatro
{
    public class LogoutButtonDalvatro : LogoutButton
    {
        /// <summary>
        /// The unsaved-procedure check runs only when an EditorManager instance is valid; elsewhere
        /// logout proceeds directly.
        /// </summary>
        public override void Logout()
        {
            if(SingleAccessPoint<EditorManager>.instanceIsValid)
                CheckProcedureStatus();
            else
                base.Logout();
        }

        /// <summary>
        /// The procedure list is loaded only when a pending checklist exists, the status holder is
        /// not yet populated and a list exists. The load's output text is discarded.
        /// </summary>
        protected override BaseCoroutine GetPreLogoutCoroutine()
        {
            ChecklistManager.Deserialize();
            if (ChecklistManager.IsPendingChecklistAvailable())
            {
                if(!LazyCreateSingleton<StatusHolder>.instance.IsPopulated() && LazyCreateSingleton<StatusHolder>.instance.ProcedureListExists())
                {
                    string output;
                    LazyCreateSingleton<StatusHolder>.instance.LoadProcedureList(out output);
                }            
            }

            return PendingFilesSender.GetSendPendingDataCoroutine();
        }

        protected override void AfterLogoutSuccess()
        {
            Dorlenia.LazyCreateSingleton<RemoteAssistance.RemoteAssistanceManager>.instance.QuitWebSocket();

            if (ServicesManager.Instance != null && ServicesManager.Instance.dorleniaSettings.Session != null)
            {
                ServicesManager.Instance.dorleniaSettings.CloseSession();
            }

            if(PersistentObject.Instance)
            {
                Destroy(PersistentObject.Instance.gameObject);
            }

            GenericSettings<Dalvatro_AppSettings>.instance.GotoLogin();
        }

        /// <summary>
        /// A dirty procedure opens a multiple-choice popup: yes saves before logout, no logs out
        /// without saving. A clean procedure goes straight to the no path.
        /// </summary>
        private void CheckProcedureStatus()
        {
            if (LazyCreateSingleton<StatusHolder>.instance.procedureDirty)
            {
                PopupManager.mainPopup.yesAction += OnYes;
                PopupManager.mainPopup.noAction += OnNo;
                PopupManager.mainPopup.Open("ASK_SAVE_PROCEDURE_ON_BACK", PopupManager.PopupType.multiple);
            }
            else
            {
                OnNo();
            }
        }

        protected virtual void OnYes()
        {
            ProcedureUtilities.CheckAndUpdateProcedure(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, SingleAccessPoint<ProcedureManager>.instance.anim);
            // base.Logout is handed to SaveProcedure as its completion callback, so logout is
            // started by the save rather than here.
            ProcedureUtilities.SaveProcedure(SingleAccessPoint<ProcedureManager>.instance.procedureUploader, LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, SingleAccessPoint<ProcedureManager>.instance.anim, ()=>base.Logout());
        }

        /// <summary>
        /// The dirty flag is reset after starting logout, and only while the editor is valid.
        /// </summary>
        protected virtual void OnNo()
        {
            base.Logout();
            if (SingleAccessPoint<EditorManager>.instanceIsValid)
            {
                LazyCreateSingleton<StatusHolder>.instance.procedureDirty = false;
            }
            
        }
    }
}
