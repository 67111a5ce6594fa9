/*
 * Creates a new datasheet for the selected procedure through a form popup. OnOpenDatasheetForm
 * checks that the procedure has form entries, then opens the popup with CheckUniqueDatasheet as
 * its OK action. That method fetches the remote datasheets, and on success CheckUnique compares
 * the entered key/value pairs against each one. An exact match raises a duplicate alert; otherwise
 * CreateDatasheet adds the datasheet locally, uploads it and refreshes the current page. If the
 * upload fails, the local datasheet is removed again.
 */
using UnityEngine;
using static Dalvatro.ProcedureInfo;
using Dorlenia.UI;
using Dorlenia;
using FrameS;
using static Dalvatro.ProcedureChecklistResult;
using System.Linq;
using System.Collections.Generic;

namespace Dalvatro
{
    public class DatasheetFormButton : MonoBehaviour
    {
        /// <summary>
        /// Shared between CheckUniqueDatasheet, which creates it, and CheckUnique, which reads its
        /// results.
        /// </summary>
        private GetRemoteDatasheets getRemoteDatasheets;
        /// <summary>
        /// Id used to look up the same popup instance in every step.
        /// </summary>
        readonly string DATASHEET_POPUP_ID = "DatasheetFormPopup";

        public void OnOpenDatasheetForm()
        {
            ProcedureInfo procInfo = StatusHolder.instance.selectedProcedure;
            if (procInfo != null)
            {
                DatasheetForm datasheetForm = procInfo.datasheetForm;
                // A missing form or a form with no entries cannot produce a datasheet, so the
                // popup is not opened.
                if (datasheetForm == null || datasheetForm.form.Count == 0)
                {
                    PopupManager.mainPopup.Open("ERROR_CREATE_DATASHEET_NODATA", PopupManager.PopupType.alert);
                    return;
                }

                DatasheetFormPopup popup = PopupManager.GetPopup(DATASHEET_POPUP_ID) as DatasheetFormPopup;
                if (popup == null)
                {
                    Debug.LogError("Popup not found DatasheetFormPopup");
                    return;
                }

                popup.Init();
                // Init does not remove earlier handlers, so the handler is removed before it is added.
                popup.okAction -= CheckUniqueDatasheet;
                popup.okAction += CheckUniqueDatasheet;
                popup.Open(PopupManager.PopupType.input);
            }
        }

        void CheckUniqueDatasheet()
        {
            // A fetch still running from an earlier OK press is stopped before the field is
            // replaced.
            if (getRemoteDatasheets != null)
            {
                getRemoteDatasheets.Stop();
            }

            getRemoteDatasheets = new GetRemoteDatasheets(StatusHolder.instance.selectedProcedure.databaseId, false, true);
            getRemoteDatasheets.successEvent += CheckUnique;
            getRemoteDatasheets.failureEvent += (a, b) =>
            {
                PopupManager.mainPopup.Open("ERROR_CREATE_DATASHEET", PopupManager.PopupType.alert);
            };
            getRemoteDatasheets.Run();
            // The waiting popup stays up until the success or failure handler opens a different
            // main popup.
            PopupManager.mainPopup.Open("DATASHEET_DATACHECK", PopupManager.PopupType.waiting);
        }

        void CheckUnique()
        {
            if (getRemoteDatasheets != null)
            {
                DatasheetFormPopup popup = PopupManager.GetPopup(DATASHEET_POPUP_ID) as DatasheetFormPopup;
                // Both lists are sorted by key, so two datasheets with the same pairs in a
                // different order compare as equal.
                List<KeyValue> newKeyValues = popup.GetDataForDB().parameter.OrderBy(k => k.key).ToList();

                List<DatasheetData> results = getRemoteDatasheets.GetContent();
                bool isUnique = false;
                foreach (DatasheetData result in results)
                {
                    // A datasheet with a different number of parameters can never be an exact
                    // match, so it is skipped.
                    if (newKeyValues.Count == result.metadata.parameter.Count)
                    {
                        List<KeyValue> remoteKeyValues = result.metadata.parameter.OrderBy(k => k.key).ToList();
                        int counter = 0;
                        
                        // counter counts matching pairs from the start and stops at the first
                        // mismatch. Example: new {a=1,b=2} and remote {b=2,a=1} both sort to a,b,
                        // so counter reaches 2, equals the count, and a match is found.
                        for (int i = 0; i < remoteKeyValues.Count; ++i)
                        {
                            if (!(newKeyValues[i].key == remoteKeyValues[i].key && newKeyValues[i].value == remoteKeyValues[i].value))
                                break;
                            counter++;
                        }
                        
                        if (counter == newKeyValues.Count)
                        {
                            // Set when an existing datasheet has exactly the same pairs; it leads
                            // to the duplicate alert below instead of creation.
                            isUnique = true;
                            break;
                        }
                    }
                }
                if (isUnique == true)
                {
                    PopupManager.mainPopup.Open("ERROR_CREATE_DATASHEET_DUPLICATED", PopupManager.PopupType.alert);
                    return;
                }
                CreateDatasheet();
                return;
            }
            // Reached only when the fetch field is null.
            Debug.LogError("GetRemoteDatasheets coroutine is null");
        }

        private void CreateDatasheet()
        {
            // When remote updates are not available, nothing is created and an alert is shown.
            if (RemoteDatasheetUpdate.IsAvailable())
            {
                DatasheetFormPopup popup = PopupManager.GetPopup(DATASHEET_POPUP_ID) as DatasheetFormPopup;
                DatasheetMetadataForDB datasheetForDB = popup.GetDataForDB();
                ProcedureInfo procInfo = StatusHolder.instance.selectedProcedure;
                // The datasheet is added to the procedure before the upload, so the failure
                // handler must remove it.
                DatasheetData newDatasheet = procInfo.CreateNewDatasheet(datasheetForDB);
                BaseCoroutine routine = new DatasheetUploader(procInfo, newDatasheet);
                // The progress popup reads its percentage from the upload routine.
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.progress).setPercentageProvider(routine);
                routine.successEvent += () =>
                {
                    PopupManager.mainPopup.Close(false);
                    // Refreshing the current page makes the new datasheet appear in the list.
                    SingleAccessPoint<PageManager>.instance.currentPage.Refresh();
                };
                routine.failureEvent += (a, b) =>
                {
                    procInfo.RemoveDatasheet(newDatasheet);
                    PopupManager.mainPopup.Open("ERROR_CREATE_DATASHEET", PopupManager.PopupType.alert);
                };
                routine.RecursiveSetVerbose(true);
                routine.Run();
            }
            else
            {
                PopupManager.mainPopup.Open("ERROR_CREATE_DATASHEET_UNAVAILABLE", PopupManager.PopupType.alert);
            }

        }
    }
}
