/*
 * Lists the selected procedure's open datasheets in an EnhancedScroller, narrowed by a search
 * string kept in StatusHolder so that it survives reopening the page. Filtering rebuilds
 * datasheetsFiltered, which the scroller delegate methods read for cell count, size and content;
 * RefreshView then reloads the scroller and jumps to the selected datasheet. On opening, a
 * coroutine waits a few frames, sizes the measuring cell to the content width and reapplies the
 * stored filter. A manual refresh runs SyncRemoteDatasheets behind a progress popup and re-filters
 * on success. A connection change either sends editor users home or redraws the visible cells.
 */
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;
using Dorlenia.Services;

namespace Dalvatro
{
    public class DatasheetSelectionPage : Page, IEnhancedScrollerDelegate
    {

        [Header("SCROLLER")]
        [SerializeField] private DatasheetButton datasheetButtonPrefab;
        /// <summary>
        /// Off-list cell used only to measure row heights. PrepareSizeCalculationCell sets its
        /// width to the scroller content width, so wrapped text is measured at the same width as in
        /// real cells.
        /// </summary>
        [SerializeField] private DatasheetButton sizeCalculationCell;
        [SerializeField] private EnhancedScroller enhancedScroller;


        [Header("UI")]
        public GameObject noDatasheetFoundMessage;
        [SerializeField] private TMP_Text datasheetsCounterText;
        [SerializeField] private TMP_Text headerText;
        [SerializeField] public TMP_InputField datasheetsFilterInputText;
        [SerializeField] private GameObject listCaptionText;
        [SerializeField] private AbstractButton createDatasheetButton;
        [SerializeField] private TMP_Text productText;
        [SerializeField] private TMP_Text procedureText;
        [SerializeField] AbstractAiManager aiManager;
        /// <summary>
        /// Backing data for the scroller delegate. FilterDatasheetList replaces it wholesale, so
        /// the indices given to GetCellView and GetCellViewSize always refer to the latest filtered
        /// list.
        /// </summary>
        [HideInInspector] public List<DatasheetData> datasheetsFiltered = new List<DatasheetData>();
        private ProcedureTypeComparer procedureTypeComparer = new ProcedureTypeComparer();
        /// <summary>
        /// Remote sync in progress, or null when none is running. The sync's endEvent clears it,
        /// and it is stopped on destroy or before a new sync starts.
        /// </summary>
        private BaseCoroutine getRemoteDatasheets;
        /// <summary>
        /// Handle to the pending InitialCellRefresh, so that reopening the page restarts the
        /// coroutine instead of running two at once.
        /// </summary>
        private Coroutine initialRefreshCoroutine;

        private void Awake()
        {
            // The scroller pulls cell count, sizes and views from this page through
            // IEnhancedScrollerDelegate.
            enhancedScroller.Delegate = this;
        }

        private void OnDestroy()
        {
            if (getRemoteDatasheets != null)
            {
                getRemoteDatasheets.Stop();
            }
        }

        private void OnEnable()
        {
            ConnectionManager.onConnectionChange += OnConnectionChange;
        }

        private void OnDisable()
        {
            ConnectionManager.onConnectionChange -= OnConnectionChange;
            // Leaving the page closes the AI procedure assistant, if an AI manager is assigned.
            if(aiManager!= null)
            {
                aiManager.CloseProcedureAssistant(false);
            }
        }

        private void OnConnectionChange()
        {
            // In Editor mode the user is told to leave and sent home once the popup's OK is
            // pressed. Other modes only redraw the visible cells.
            if(LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor)
            {
                PopupManager.mainPopup.okAction += GenericSettings<Dalvatro_AppSettings>.instance.GotoHome;
                PopupManager.mainPopup.Open("FORCE_EXIT_EDIT_OFFLINE_MESSAGE", PopupManager.PopupType.alert);
            }
            else
            {
                enhancedScroller.RefreshActiveCellViews();
            }

            if(createDatasheetButton)
            {
                // Creating a datasheet is blocked while in offline mode.
                createDatasheetButton.SetInteractable(!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode);
            }
        }


        /// <summary>
        /// Builds the top bar title as "&lt;mode&gt;/&lt;datasheet menu&gt;"; for example, Training
        /// mode gives the translation of TRAINING, a slash, then the translation of DATASHEET_MENU.
        /// A mode outside the switch leaves the mode key empty before translation.
        /// </summary>
        public override void JustOpened()
        {
            if(SingleAccessPoint<Topbar>.instanceIsValid)
            {
                string title = "";
                switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
                {
                    case MenuMode.Maintenance:
                        title += "MAINTENANCE";
                        break;
                    case MenuMode.Editor:
                        title += "EDITOR_2D";
                        break;
                    case MenuMode.Troubleshooting:
                        title += "TROUBLESHOOTING";
                        break;
                    case MenuMode.Training:
                        title += "TRAINING";
                        break;
                }
                title = TextManager.Translate(title) + "/";

                title += TextManager.Translate("DATASHEET_MENU");

                SingleAccessPoint<Topbar>.instance.SetTitle(title);
                SingleAccessPoint<Topbar>.instance.EnableHome(true);

                SingleAccessPoint<Topbar>.instance.ShowAiIfAvailable(!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode);
            }

            if(SingleAccessPoint<HomeTopArea>.instanceIsValid)
            {
                SingleAccessPoint<HomeTopArea>.instance.SetMessage(TextManager.Translate("HOME_MESSAGE_PROCEDURE"));
                SingleAccessPoint<HomeTopArea>.instance.SetMode(true);
            }

            if(createDatasheetButton)
            {
                // Only supervisors see the create button, and it is interactable only while
                // online.
                createDatasheetButton.gameObject.SetActive(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.supervisorRole);
                createDatasheetButton.SetInteractable(!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode);
            }

            // The caption row is shown only on wide screens. For example, 1920x1080 gives about
            // 1.78 and shows it, while 1024x768 gives about 1.33 and hides it.
            float aspectRatio = (float)Screen.width / (float)Screen.height;
            if (listCaptionText)
            {
                listCaptionText.SetActive(aspectRatio > 1.35f);
            }

            if (productText)
            {
                productText.text = LazyCreateSingleton<StatusHolder>.instance.selectedModel.displayName;
            }

            if (procedureText)
            {
                procedureText.text = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName;
            }

            SetHeader();

            // Stop any earlier pending refresh, so two coroutines never filter and reload the list
            // one after the other.
            if(initialRefreshCoroutine!=null)
            {
                StopCoroutine(initialRefreshCoroutine);
            }
            initialRefreshCoroutine = StartCoroutine(InitialCellRefresh());
        }

        public override void Refresh()
        {
            base.Refresh();
            RefreshDatasheets();
        }

        /// <summary>
        /// Waits one frame before measuring the content width, then two more frames before the
        /// stored filter is reapplied and the scroller is reloaded. Clears its own handle when it
        /// finishes.
        /// </summary>
        IEnumerator InitialCellRefresh()
        {
            yield return null;
            PrepareSizeCalculationCell();
            yield return null;
            yield return null;
            RefreshDatasheets();
            initialRefreshCoroutine = null;
        }

        /// <summary>
        /// Resizes the measuring cell through a DelegateCoroutine with delay 0. When that ends, it
        /// reloads the scroller so row heights are recomputed at the new width.
        /// </summary>
        private void UpdateOnScreenMode()
        {
            var delayCoroutine = new DelegateCoroutine(PrepareSizeCalculationCell, 0);
            delayCoroutine.endEvent += RefreshView;
            delayCoroutine.Run();
        }

        private void PrepareSizeCalculationCell()
        {
            // Rows wrap to this width, so the measuring cell must match it for CalculateSize to
            // return the real row heights.
            float containerWidth = enhancedScroller.GetComponent<UnityEngine.UI.ScrollRect>().content.GetComponent<RectTransform>().rect.width;
            sizeCalculationCell.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, containerWidth);
            sizeCalculationCell.GetComponent<RectTransform>().ForceUpdateRectTransforms();
        }

        /// <summary>
        /// Whitespace-only input counts as no filter. If the result equals the stored filter, the
        /// method returns early with no rebuild; for example, "  " becomes "", and nothing happens
        /// if the stored filter is already "".
        /// </summary>
        public void OnDatasheetSearch(string filterStr)
        {
            if(string.IsNullOrWhiteSpace(filterStr))
            {
                filterStr = "";
            }

            if (LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter == filterStr)
            {
                return;
            }
            FilterDatasheetList(filterStr);
        }

        public void OnDatasheetRefresh()
        {
            UpdateDatasheetList();
        }

        /// <summary>
        /// Stores the filter in StatusHolder before rebuilding, so RefreshDatasheets reapplies it
        /// when the page is shown again. When nothing matches, the scroller is hidden and not
        /// reloaded.
        /// </summary>
        public void FilterDatasheetList(string filterStr)
        {
            if (string.IsNullOrWhiteSpace(filterStr))
            {
                filterStr = "";
            }
            LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter = filterStr;
            datasheetsFiltered = GetDatasheetFilteredList(filterStr);
            if (UpdateNumberAfterFilter())
            {
                return;
            }
            RefreshView();
        }

        /// <summary>
        /// Clears both the stored filter and the input field, then reapplies the empty filter so
        /// the full open list comes back.
        /// </summary>
        public void DeleteDatasheetFilterText()
        {
            LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter = "";
            datasheetsFilterInputText.text = "";
            FilterDatasheetList(LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter);
        }

        /// <summary>
        /// Updates the counter and swaps the empty message for the scroller, or back. Returns true
        /// when nothing matched, which FilterDatasheetList uses to skip reloading a hidden
        /// scroller.
        /// </summary>
        private bool UpdateNumberAfterFilter()
        {
            if (datasheetsCounterText != null)
            {
                datasheetsCounterText.text = TextManager.Translate("DATASHEETS_FOUND", datasheetsFiltered.Count);
            }

            bool listEmpty = !datasheetsFiltered.Any();
            noDatasheetFoundMessage.SetActive(listEmpty);
            enhancedScroller.gameObject.SetActive(!listEmpty);

            return listEmpty;
        }

        /// <summary>
        /// Matches the filter against each metadata parameter's value, ignoring case; parameter
        /// names are not searched. For example, "pump" matches a value "Main PUMP 2". A datasheet
        /// matches on its first matching value.
        /// </summary>
        private bool DatasheetValueContainsString(DatasheetData data, string filterStr)
        {
            filterStr = filterStr.ToLowerInvariant();
            foreach (var x in data.metadata.parameter)
            {
                if (x.value.ToLower().Contains(filterStr))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the optional text filter, then drops datasheets with no parameters and those
        /// that are completed or aborted, then sorts newest creation_date first. The query stays
        /// lazy until ToList at the end.
        /// </summary>
        private List<DatasheetData> GetDatasheetFilteredList(string filterStr)
        {
            IEnumerable<DatasheetData> datasheetList;
            if (string.IsNullOrWhiteSpace(filterStr))
            {
                datasheetList = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.datasheets;
            }
            else
            {
                datasheetList = LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.datasheets.Where(x => DatasheetValueContainsString(x, filterStr));
            }

            datasheetList = datasheetList.Where(x => x.metadata.parameter.Any());
            datasheetList = datasheetList.Where(x => x.status != ExecutionStatus.completed && x.status != ExecutionStatus.aborted);
            datasheetList = datasheetList.OrderByDescending(x => x.creation_date);
            return datasheetList.ToList();
        }

        /// <summary>
        /// SetTextWithoutNotify puts the stored filter back into the field without raising its
        /// change callbacks, then the list is rebuilt from that filter.
        /// </summary>
        private void RefreshDatasheets()
        {
            if(datasheetsFilterInputText)
            {
                datasheetsFilterInputText.SetTextWithoutNotify(LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter);
            }
            FilterDatasheetList(LazyCreateSingleton<StatusHolder>.instance.datasheetListFilter);
        }

        /// <summary>
        /// Shows the translated menu mode name in the header. An unlisted mode translates an empty
        /// key.
        /// </summary>
        private void SetHeader()
        {
            if (headerText == null) return;

            string messageKey = "";
            switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
            {
                case MenuMode.Maintenance:
                    messageKey = "MAINTENANCE";
                    break;
                case MenuMode.Training:
                    messageKey = "TRAINING";
                    break;
                case MenuMode.Editor:
                    messageKey = "EDITOR_2D";
                    break;
                case MenuMode.Troubleshooting:
                    messageKey = "TROUBLESHOOTING";
                    break;
            }
            headerText.text = TextManager.Translate(messageKey);
        }

        /// <summary>
        /// Stops any sync in progress before starting a new one. The sync drives the progress popup
        /// through setPercentageProvider. On success the list is re-filtered and the popup closed;
        /// on failure the popup is replaced by an alert and the message is logged.
        /// </summary>
        private void UpdateDatasheetList()
        {
            if (getRemoteDatasheets != null)
            {
                getRemoteDatasheets.Stop();
            }

            getRemoteDatasheets = new SyncRemoteDatasheets(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure, true, false);
            getRemoteDatasheets.successEvent += GetDatasheetSuccessCallback;
            getRemoteDatasheets.failureEvent += GetDatasheetFailureCallback;
            getRemoteDatasheets.endEvent += () =>
            {
                getRemoteDatasheets = null;
            };
            PopupManager.mainPopup.Open("REFRESHING_DATASHEETS", PopupManager.PopupType.progress);
            PopupManager.mainPopup.setPercentageProvider(getRemoteDatasheets);
            getRemoteDatasheets.Run();
        }

        private void GetDatasheetSuccessCallback()
        {
            RefreshDatasheets();
            PopupManager.mainPopup.Close();
        }

        private void GetDatasheetFailureCallback(int errorCode, string errorMsg)
        {
            PopupManager.mainPopup.Open("DATASHEET_DOWNLOAD_ERROR", PopupManager.PopupType.alert);
            Debug.LogError(errorMsg);
        }

        /// <summary>
        /// Takes a pooled or new cell built from the prefab and binds it to the filtered item at
        /// dataIndex.
        /// </summary>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            var cellView = scroller.GetCellView(datasheetButtonPrefab) as DatasheetButton;
            var data = datasheetsFiltered[dataIndex];
            cellView.Init(data);
            return cellView;
        }

        /// <summary>
        /// Height comes from the measuring cell laid out with the same data, so rows with longer
        /// text get taller cells.
        /// </summary>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return sizeCalculationCell.CalculateSize(datasheetsFiltered[dataIndex]);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return datasheetsFiltered.Count;
        }

        /// <summary>
        /// After reloading, aligns the selected datasheet with the start of the viewport if it is
        /// still in the filtered list. IndexOf returns -1 when it was filtered out or nothing is
        /// selected, and then the reloaded position is kept.
        /// </summary>
        public void RefreshView()
        {
            enhancedScroller.ReloadData();
            int currentDataIndex = datasheetsFiltered.IndexOf(LazyCreateSingleton<StatusHolder>.instance.selectedDatasheet);
            if (currentDataIndex != -1)
            {
                enhancedScroller.JumpToDataIndex(currentDataIndex, 0f, 0f, true);
            }
        }

        /// <summary>
        /// Reloads the rows without jumping to the selected datasheet.
        /// </summary>
        public void ReloadData()
        {
            enhancedScroller.ReloadData();
        }
    }
}
