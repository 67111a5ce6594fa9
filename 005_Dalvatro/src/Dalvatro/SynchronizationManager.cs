/*
 * Chooses the starting page from saved state and runs model and procedure synchronisation.
 * UpdateProcedureList resets StatusHolder. When offline it goes straight to the models page.
 * Otherwise it builds the sync chain from downloaderConfiguration, ties a progress popup to it and
 * runs it. The downloader field also guards against concurrent runs and is cleared in the end
 * handler. ResolveStatusHolder uses data in memory or on disk when it can and falls back to a
 * fresh sync.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;
using Dorlenia.UI;
using FrameS;

namespace Dalvatro
{
    /// <summary>
    /// Responsible to start downloading process
    /// </summary>
    public class SynchronizationManager : SingleAccessPoint<SynchronizationManager>
    {
        /// <summary>
        /// Assigned in the inspector; DefaultDownloaderConfiguration is one implementation.
        /// </summary>
        public AbstractDownloaderConfiguration downloaderConfiguration;

        [Space]
        public UnityEvent onDownloadModelsSuccessCallback;
        public UnityEvent onDownloadModelsFailCallback;
        /// <summary>
        /// Non-null only while a sync started by UpdateProcedureList is running.
        /// </summary>
        private CoroutineProvider<List<ModelData>> downloader = null;
        /// <summary>
        /// Recreated for each sync and handed to the chain; any entries present after success are
        /// shown in an error popup.
        /// </summary>
        private List<string> ignoredErrorsList;

        /// <summary>
        /// Start is called before the first frame update
        /// </summary>
        private void Start()
        {
            // Without populated data, Home is shown whatever selection was saved.
            if (LazyCreateSingleton<StatusHolder>.instance.IsPopulated() == false)
            {
                PageManager.instance.SetPageByName("Home");
                return;
            }
            // A selected datasheet reopens its page only in Maintenance mode;
            // otherwise a selected procedure takes priority.
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Maintenance && LazyCreateSingleton<StatusHolder>.instance.HasSelectedDatasheet())
            {
                PageManager.instance.SetPageByName("DatasheetSelection");
                return;
            }
            // Reached outside Maintenance mode, or in Maintenance mode with no selected datasheet.
            if (LazyCreateSingleton<StatusHolder>.instance.HasSelectedProcedure())
            {
                PageManager.instance.SetPageByName("ProcedureSelection");
                return;
            }
            PageManager.instance.SetPageByName("Home");
        }

        public void ShowModelsList()
        {
            PageManager.instance.SetPageByName("ModelSelection");
        }

        public void UpdateProcedureList(bool reloadQueues=false)
        {
            // A second call while a sync is running is ignored with a warning, not queued.
            if(downloader != null)
            {
                Debug.LogWarning("UpdateProcedureList already in execution");
                return;
            }
            // ResetAll runs before the offline branch, so it also happens when no download
            // follows.
            LazyCreateSingleton<StatusHolder>.instance.ResetAll();
            
            ignoredErrorsList = new List<string>();
            if (LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                // Offline, nothing is downloaded. With reloadQueues the checklists are
                // deserialized before the models page opens.
                if (reloadQueues)
                {
                    AfterLoadProcedureList();
                }
                else
                {
                    ShowModelsList();
                }
                return;
            }

            downloader = downloaderConfiguration.CreateModelsSyncCoroutine(ignoredErrorsList);
            // Handlers are attached before Run, so no event fires before they are in place.
            downloader.successEvent += OnDownloadProductsSuccess;
            downloader.failureEvent += OnDownloadProductsFailure;
            // The end handler navigates and clears downloader, which allows a new sync afterwards.
            downloader.endEvent += () =>
            {
                if (reloadQueues)
                {
                    AfterLoadProcedureList();
                }
                else
                {
                    ShowModelsList();
                }
                downloader = null;
            };
            PopupManager.mainPopup.Open("REFRESHING_MODELS", PopupManager.PopupType.progress);
            // The progress popup reads its percentage from the running downloader.
            PopupManager.mainPopup.setPercentageProvider(downloader);
            downloader.Run();
        }

        /// <summary>
        /// compatibility method for old getProductManager flow
        /// </summary>
        public void ResolveStatusHolder()
        {
            // The selection is reset first. If data is already in memory, the models page opens
            // without reading saved files.
            LazyCreateSingleton<StatusHolder>.instance.ResetSelection();
            if (LazyCreateSingleton<StatusHolder>.instance.IsPopulated())
            {
                ShowModelsList();
                return;
            }
           
            if (LazyCreateSingleton<StatusHolder>.instance.ProcedureListExists())
            {
                var result = LazyCreateSingleton<StatusHolder>.instance.LoadProcedureList(out var warningMsg);
                // WARNING still uses the loaded list but shows an alert first. UNUSABLE discards
                // it and syncs with reloadQueues, so the checklists are deserialized after the
                // download.
                switch (result)
                {
                    case StatusHolder.LoadResult.SUCCESS:
                        AfterLoadProcedureList();
                        break;
                    case StatusHolder.LoadResult.WARNING:
                        PopupManager.mainPopup.Open(warningMsg, PopupManager.PopupType.alert);
                        AfterLoadProcedureList();
                        break;
                    case StatusHolder.LoadResult.UNUSABLE:
                        UpdateProcedureList(true);
                        break;
                    default:
                        Debug.LogError("unimplemented swith case " + result);
                        break;
                }
            }
            else
            {
                // With no saved list, a full sync with reloadQueues is the only way to get data.
                UpdateProcedureList(true);
            }
        }

        private void AfterLoadProcedureList()
        {
            ChecklistManager.Deserialize();
            ShowModelsList();
        }

        /// <summary>
        /// Closes the progress popup, stores the downloaded models with the current local time as a
        /// Unix timestamp, and saves the list.
        /// </summary>
        private void OnDownloadProductsSuccess()
        {
            PopupManager.mainPopup.Close();
            LazyCreateSingleton<StatusHolder>.instance.SetModelsList(downloader.GetContent());
            LazyCreateSingleton<StatusHolder>.instance.lastUpdate = TimeUtility.DateTimeToUnixTimeStamp(System.DateTime.Now);
            LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
            if (ignoredErrorsList.Count > 0)
            {
                // When errors were ignored, the success event waits until the user confirms the
                // error popup.
                PopupManager.GetPopup("ErrorPopup").okAction += () =>
                {
                    onDownloadModelsSuccessCallback?.Invoke();
                };
                PopupManager.GetPopup("ErrorPopup").Open(FormatErrors(), PopupManager.PopupType.alert);
            }
            else
            {
                onDownloadModelsSuccessCallback?.Invoke();
            }
        }

        /// <summary>
        /// An alert is shown and the fail event is raised; navigation still comes from the end
        /// handler.
        /// </summary>
        private void OnDownloadProductsFailure(int errorCode, string errorMsg)
        {
            PopupManager.mainPopup.Open("MODEL_DOWNLOAD_ERROR", PopupManager.PopupType.alert);
            onDownloadModelsFailCallback?.Invoke();
            Debug.LogError(errorMsg);
        }

        /// <summary>
        /// Only the first error is listed (showedErrors is 1), and the remaining ones are summed up
        /// as a count. With three errors, errorsMsg is "1)" plus the first error and a newline,
        /// followed by AND_OTHERS translated with 2. The result is ERRORS_OCCURRED translated with
        /// 3 and that text.
        /// </summary>
        private string FormatErrors()
        {
            var errorsMsg = "";
            var showedErrors = 1;
            var num = 1;
            foreach(var error in ignoredErrorsList.Take(showedErrors))
            {
                errorsMsg += num.ToString() + ")" + error + "\n";
                num++;
            }
            if (ignoredErrorsList.Count > showedErrors)
            {
                errorsMsg += TextManager.Translate("AND_OTHERS", ignoredErrorsList.Count - showedErrors);
            }
            return TextManager.Translate("ERRORS_OCCURRED", ignoredErrorsList.Count, errorsMsg);
        }
    }
}
