/*
 * Shared helpers that save or delete a procedure through an uploader while showing progress and
 * result popups, plus static staging for a pending name and description. The rename UI writes
 * procedureNameNew and procedureDescNew. CheckAndUpdateProcedure copies them onto the
 * ProcedureInfo and animation before a save, and ResetNewProcedureData clears them. SaveProcedure
 * and DeleteProcedure each get a coroutine from the uploader, open a progress popup fed by it, and
 * attach failure and success handlers. Each handler opens an alert whose OK runs the caller's
 * callback, and then the coroutine is started.
 */
using System;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public static class ProcedureUtilities
    {
        /// <summary>
        /// null means no pending rename. CheckAndUpdateProcedure also ignores an empty staged name,
        /// but it does apply an empty staged description.
        /// </summary>
        public static string procedureNameNew;
        public static string procedureDescNew;

        public static void ResetNewProcedureData()
        {
            procedureNameNew = null;
            procedureDescNew = null;
        }

        public static void SaveProcedure(AbstractUploader uploader, ProcedureInfo procedureInfo, DorleniaAnimation anim, Action onSuccess, Action onFail = null, bool uploadToRemote = true, bool showSuccesPopup = true)
        {
            if (uploader != null)
            {
                var coroutine = uploader.GetSaveAndUploadProcedureCoroutine(procedureInfo, anim, uploadToRemote);
                
                // The progress popup is opened and bound to the coroutine before Run, so it is on
                // screen while the coroutine works.
                PopupManager.mainPopup.Open("SAVING", PopupManager.PopupType.progress, false, false);
                PopupManager.mainPopup.setPercentageProvider(coroutine);
                coroutine.failureEvent += delegate (int errorCode, string errorMsg)
                {
                    Debug.LogError("Error saving procedure: " + errorMsg + "\nerrorCode = " + errorCode);
                    // The callback is added to okAction, so it runs only when the alert's OK is
                    // pressed. The lambda wrapper lets a null onFail be skipped.
                    PopupManager.mainPopup.okAction += () => { onFail?.Invoke(); };
                    PopupManager.mainPopup.Open("ERROR_SAVE_PROCEDURE", PopupManager.PopupType.alert, false, false);
                };
                coroutine.successEvent += delegate ()
                {
                    // With showSuccesPopup false, onSuccess runs at once instead of waiting for
                    // OK.
                    if (showSuccesPopup)
                    {
                        PopupManager.mainPopup.okAction += () => { onSuccess?.Invoke(); };
                        PopupManager.mainPopup.Open("SUCCESS_SAVE_PROCEDURE", PopupManager.PopupType.alert, false, false);
                    }
                    else
                    {
                        onSuccess?.Invoke();
                    }
                    // The dirty flag is cleared only on success. Without a popup this happens
                    // after onSuccess; with one it happens before the user presses OK.
                    LazyCreateSingleton<StatusHolder>.instance.procedureDirty = false;
                };

                coroutine.Run();
            }
            else
            {
                // With no uploader there is no coroutine and no progress popup, but OK on the
                // error alert still runs onFail.
                Debug.LogError("Impossible to find Uploader");
                PopupManager.mainPopup.okAction += () => { onFail?.Invoke(); };
                PopupManager.mainPopup.Open("ERROR_SAVE_PROCEDURE", PopupManager.PopupType.alert, false, false);
            }
        }

        public static void DeleteProcedure(AbstractUploader uploader, ProcedureInfo procedureInfo, ModelData modelData, Action onSuccess, Action onFail)
        {
            if (uploader != null)
            {
                var coroutine = uploader.GetRemoveProcedureCoroutine(procedureInfo, modelData);
                // Unlike SaveProcedure, deletion always shows the success alert and does not
                // change the dirty flag.
                PopupManager.mainPopup.Open("LOADING", PopupManager.PopupType.progress, false, false);
                PopupManager.mainPopup.setPercentageProvider(coroutine);
                coroutine.failureEvent += delegate (int errorCode, string errorMsg)
                {
                    Debug.LogError("Error deleting procedure: " + errorMsg + "\nerrorCode = " + errorCode);

                    PopupManager.mainPopup.okAction += () => { onFail?.Invoke(); };
                    PopupManager.mainPopup.Open("ERROR_DELETE_PROCEDURE", PopupManager.PopupType.alert, false, false);
                };
                coroutine.successEvent += delegate ()
                {
                    PopupManager.mainPopup.okAction += () => { onSuccess?.Invoke(); };
                    PopupManager.mainPopup.Open("SUCCESS_DELETE_PROCEDURE", PopupManager.PopupType.alert, false, false);
                };
                coroutine.Run();
            }
            else
            {
                Debug.LogError("Impossible to find Uploader");
                PopupManager.mainPopup.okAction += () => { onFail?.Invoke(); };
                PopupManager.mainPopup.Open("ERROR_DELETE_PROCEDURE", PopupManager.PopupType.alert, false, false);
            }
        }

        public static void CheckAndUpdateProcedure(ProcedureInfo procedureInfo, DorleniaAnimation anim)
        {
            // The name must be non-empty and different from the current one; for example, staging
            // "A" over a displayName of "A" changes nothing. The animation's name is kept in step
            // with displayName.
            if (!string.IsNullOrEmpty(procedureNameNew) && procedureNameNew != procedureInfo.displayName)
            {
                procedureInfo.displayName = procedureNameNew;
                anim.name = procedureNameNew;
            }

            // Unlike the name, an empty string is applied here, so staging "" clears the
            // description.
            if (procedureDescNew != null && procedureDescNew != procedureInfo.description)
            {
                procedureInfo.description = procedureDescNew;
                anim.description = procedureDescNew;
            }
        }
    }
}
