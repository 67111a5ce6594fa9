/*
 * Lists the selected model's procedures in a virtualized scroller and keeps the list in step with
 * the filters stored on the StatusHolder singleton. Search text, the drafts and description
 * checkboxes and the type toggles each write their value to StatusHolder and then rebuild
 * procedureInfosFiltered through FilterProcedureNameList. That method filters and sorts the
 * procedures, updates the counter and empty-state objects, and reloads the scroller. The scroller
 * then pulls cells and cell heights back through the IEnhancedScrollerDelegate methods. Because
 * the filters live on the singleton, they survive between openings: JustOpened pushes them back
 * into the controls and schedules the first refresh a few frames later.
 */
using EnhancedUI.EnhancedScroller;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ProcedureSelectionPage : Page, IEnhancedScrollerDelegate
    {
        [Header("SCROLLER"), SerializeField] private ProcedureButton procedureButtonPrefab;
        /// <summary>
        /// Hidden cell used only to measure heights: GetCellViewSize asks it for the size of each
        /// procedure, so its width must match the real cells.
        /// </summary>
        [SerializeField] private ProcedureButton sizeCalculationCell;
        [SerializeField] private EnhancedScroller enhancedScroller;

        [Header("UI")]
        public GameObject noProceduresFoundError;
        [SerializeField]
        private TMP_Text proceduresCounterText;
        [SerializeField]
        private TMP_Text headerText;
        public TMP_InputField proceduresFilterInputText;
        [SerializeField]
        private GameObject listCaptionText; //Id, Description/status label at the top of the list
        [SerializeField]
        private GameObject createProcedureButton;
        [SerializeField]
        private GameObject procTypeToggles;
        [SerializeField]
        private GameObject draftSeparator;
        [SerializeField]
        private DorleniaCheckbox showDraftsCheckbox;
        [SerializeField]
        private DorleniaCheckbox showDescriptionsCheckbox;
        [SerializeField]
        private DorleniaToggleButtonGroup typeFilters;
        [SerializeField]
        private TMP_Text productText;
        [SerializeField]
        private ProcedureType editorProceduresToShow = ProcedureType.PROC_2D;

        [SerializeField]
        private AbstractAiManager aiManager;

        /// <summary>
        /// Rows that the scroller currently shows; the delegate methods index straight into this
        /// list, so it must be replaced before any ReloadData.
        /// </summary>
        [HideInInspector] public List<ProcedureInfo> procedureInfosFiltered = new List<ProcedureInfo>();
        private ProcedureTypeComparer procedureTypeComparer = new ProcedureTypeComparer();

        /// <summary>
        /// Handle to the pending InitialCellRefresh, kept so a second JustOpened can stop it before
        /// starting a new one.
        /// </summary>
        private Coroutine initialRefreshCoroutine;

        void Awake()
        {
            //Set the event
            if (typeFilters != null) typeFilters.OnSelectionChanged.AddListener(OnTypeFilterValueChange);

            // Hands the scroller this page as its data source, so it calls GetNumberOfCells,
            // GetCellViewSize and GetCellView from here on.
            enhancedScroller.Delegate = this;
        }

        void OnEnable()
        {
            // Subscribed only while enabled; OnDisable removes the handler so a hidden page gets
            // no connection events.
            ConnectionManager.onConnectionChange += OnConnectionChange;
        }

        void OnDisable()
        {
            ConnectionManager.onConnectionChange -= OnConnectionChange;
            if (aiManager != null)
            {
                aiManager.CloseProcedureAssistant(false);
            }
        }

        private void OnConnectionChange()
        {
            // In Editor mode a connection change leads back home through a popup; in any other
            // mode only the visible cells are redrawn, and the list is not rebuilt.
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor)
            {
                PopupManager.mainPopup.okAction += GenericSettings<Dalvatro_AppSettings>.instance.GotoHome;
                PopupManager.mainPopup.Open("FORCE_EXIT_EDIT_OFFLINE_MESSAGE");
            }
            else //Just refresh the page
            {
                enhancedScroller.RefreshActiveCellViews();
            }
        }

        public override void JustOpened()
        {
            if (SingleAccessPoint<Topbar>.instanceIsValid)
            {
                // The title is built as the translated mode, a slash, and the translated procedure
                // menu, e.g. Training gives TRAINING then "/" then PROCEDURE_MENU, each
                // translated.
                string text = "";
                switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
                {
                    case MenuMode.Maintenance:
                        {
                            text += "MAINTENANCE";
                            break;
                        }
                    case MenuMode.Editor:
                        {
                            text += "EDITOR_2D";
                            break;
                        }
                    case MenuMode.Troubleshooting:
                        {
                            text += "TROUBLESHOOTING";
                            break;
                        }
                    case MenuMode.Training:
                        {
                            text += "TRAINING";
                            break;
                        }
                }
                
                text = TextManager.Translate(text)+"/";

                text += TextManager.Translate("PROCEDURE_MENU");
                SingleAccessPoint<Topbar>.instance.SetTitle(text);
                SingleAccessPoint<Topbar>.instance.EnableHome(true);
                // The AI entry is offered only when the user is not in offline mode.
                SingleAccessPoint<Topbar>.instance.ShowAiIfAvailable(!LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode);
            }

            if(SingleAccessPoint<HomeTopArea>.instanceIsValid)
            {
                SingleAccessPoint<HomeTopArea>.instance.SetMessage(TextManager.Translate("HOME_MESSAGE_PROCEDURE"));
                SingleAccessPoint<HomeTopArea>.instance.SetMode(true);
            }

            if (draftSeparator)
            {
                // Drafts exist only for users who can edit in 2D, so the separator and the drafts
                // checkbox follow editor2dAvailable.
                draftSeparator.SetActive(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable);
            }
            if (showDraftsCheckbox)
            {
                showDraftsCheckbox.gameObject.SetActive(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable);
            }
            if (createProcedureButton)
            {
                createProcedureButton.SetActive(LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor);
            }
            float aspect = (float)Screen.width / Screen.height;
            if (listCaptionText)
            {
                // The caption row needs a wide screen: 1920x1080 gives 1.78 and shows it, 4:3
                // gives 1.33 and hides it, and portrait hides it.
                listCaptionText.SetActive(aspect > 1.35f);
            }

            productText.text = LazyCreateSingleton<StatusHolder>.instance.selectedModel.displayName;

            RefreshToggles();
            SetHeader();
            // Stops any refresh still pending from an earlier opening, so two delayed reloads
            // cannot run one after the other.
            if (initialRefreshCoroutine != null) StopCoroutine(initialRefreshCoroutine);

            initialRefreshCoroutine = StartCoroutine(InitialCellRefresh());
        }

        IEnumerator InitialCellRefresh()
        {
            // Waits a frame so the scroller content has a laid-out width before the measuring cell
            // copies it.
            yield return null;
            PrepareSizeCalculationCell();
            // Two more frames pass so the resized measuring cell has settled before heights are
            // computed during the reload.
            yield return null;
            yield return null;
            RefreshProcedures();
            initialRefreshCoroutine = null;
        }

        void UpdateOnScreenMode()
        {
            // Same order as the initial refresh: resize the measuring cell first, and rebuild the
            // view only after the delegate coroutine ends.
            DelegateCoroutine co = new DelegateCoroutine(PrepareSizeCalculationCell, 0f);
            co.endEvent += RefreshView;
            co.Run();
        }

        private void PrepareSizeCalculationCell()
        {
            // The content rect width is the width every real cell gets, so the measuring cell is
            // stretched to it and refreshed at once so CalculateSize sees the new width.
            float maxWidth = enhancedScroller.GetComponent<ScrollRect>().content.GetComponent<RectTransform>().rect.width;
            sizeCalculationCell.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, maxWidth);
            ((RectTransform)sizeCalculationCell.transform).ForceUpdateRectTransforms();
        }

        public void OnProcedureSearch(string filterStr)
        {
            // Blank or whitespace input counts as no filter, so typing only spaces when no filter
            // is set causes no reload.
            if (string.IsNullOrWhiteSpace(filterStr))
            {
                filterStr = "";
            }
            // Skips the rebuild when the text matches the stored filter.
            if (LazyCreateSingleton<StatusHolder>.instance.procedureListFilter == filterStr)
            {
                return;
            }
            FilterProcedureNameList(filterStr);
        }

        public void FilterProcedureNameList(string filterStr)
        {
            if (string.IsNullOrWhiteSpace(filterStr))
            {
                filterStr = "";
            }
            // Stored on the singleton, so the search survives leaving and reopening the page.
            LazyCreateSingleton<StatusHolder>.instance.procedureListFilter = filterStr;
            procedureInfosFiltered = GetProcedureFilteredList(filterStr);
            // When nothing matches, the scroller is hidden and the empty message shown, so there
            // is nothing to reload.
            if (UpdateNumberAfterFilter())
            {
                return;
            }

            RefreshView();
        }

        public void DeleteProcedureFilterText()
        {
            // The stored filter is cleared before the field, so if the field's change event
            // reaches OnProcedureSearch it finds the same text and returns; the explicit call
            // below does the rebuild.
            LazyCreateSingleton<StatusHolder>.instance.procedureListFilter = "";
            proceduresFilterInputText.text = "";
            FilterProcedureNameList(LazyCreateSingleton<StatusHolder>.instance.procedureListFilter);
        }

        private bool UpdateNumberAfterFilter()
        {
            if (proceduresCounterText != null)
            {
                proceduresCounterText.text = TextManager.Translate("PROCEDURES_FOUND", procedureInfosFiltered.Count);
            }

            // True means the list is empty: the empty message is shown and the scroller hidden,
            // and the caller skips the reload.
            bool mustBeEmpty = !procedureInfosFiltered.Any();
            noProceduresFoundError.SetActive(mustBeEmpty);

            enhancedScroller.gameObject.SetActive(!mustBeEmpty);
            return mustBeEmpty;
        }

        /// <summary>
        /// Builds a lazy LINQ chain over the selected model's procedures, evaluated only at ToList,
        /// so all StatusHolder values are read at that moment.
        /// </summary>
        private List<ProcedureInfo> GetProcedureFilteredList(string filterStr)
        {
            IEnumerable<ProcedureInfo> procedureInfos;

            if (string.IsNullOrWhiteSpace(filterStr))
            {
                procedureInfos = LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos;
            }
            else
            {
                // The match is a case-insensitive substring of the display name or the
                // description, e.g. "pump" matches "Pump Check".
                procedureInfos = LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos.Where(x => x.displayName.ToLower().Contains(filterStr.ToLower()) || x.description.ToLower().Contains(filterStr.ToLower()));
            }

            //check if the user wants only checklist 
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Maintenance)
            {
                // Maintenance lists only procedures that have a checklist and a datasheet form
                // with at least one entry.
                procedureInfos = procedureInfos.Where(x => x.hasChecklist && x.datasheetForm != null && x.datasheetForm.form.Count > 0);
            }

            if (!LazyCreateSingleton<StatusHolder>.instance.showNewFormatProcedures)
            {
                // Procedures flagged as needing an upgrade stay hidden unless
                // showNewFormatProcedures is on.
                procedureInfos = procedureInfos.Where(x => x.requireUpgrade == false);
            }


            procedureInfos = procedureInfos.Where(x => x.IsCompatibleWithStatus(LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter));

            // HasFlag passes a procedure only when all bits of its type are in the filter: with a
            // filter of PROC_3D | PROC_2D, a PROC_AR procedure is dropped.
            procedureInfos = procedureInfos.Where(p => LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter.HasFlag(p.procedureType));

            // Sort keys in order: drafts first (see ProcedureTypeComparer); then, only in offline
            // mode, procedures usable offline before the others, because false sorts before true;
            // then display name and scene name, ignoring case. Online, the second key is false for
            // every procedure and has no effect.
            procedureInfos = procedureInfos.OrderBy(x => x, procedureTypeComparer)
                                            .ThenBy(x => !x.availableOffline && LazyCreateSingleton<FrameS.UserManager>.instance.offlineMode)
                                            .ThenBy(x => x.displayName.ToLowerInvariant())
                                            .ThenBy(x => x.sceneName.ToLowerInvariant());

            return procedureInfos.ToList();
        }

        public void OnClickShowDraftOrProcedures()
        {
            // Checked shows drafts and procedures alike; unchecked limits the list to non-drafts.
            LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter = showDraftsCheckbox.IsOn ? ProcedureStatusFilter.All : ProcedureStatusFilter.Procedure;
            RefreshProcedures();

            if (draftSeparator)
            {
                draftSeparator.SetActive(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable);
            }
            showDraftsCheckbox.gameObject.SetActive(LazyCreateSingleton<FrameS.UserManager>.instance.loggedUser.editor2dAvailable);
        }

        public void OnShowDescription()
        {
            LazyCreateSingleton<StatusHolder>.instance.showProcedureDescription = showDescriptionsCheckbox.IsOn;
            RefreshProcedures();
        }

        private void RefreshProcedures()
        {
            if (proceduresFilterInputText)
            {
                // Writes the stored filter into the field without firing its change event, so
                // OnProcedureSearch is not re-entered.
                proceduresFilterInputText.SetTextWithoutNotify(LazyCreateSingleton<StatusHolder>.instance.procedureListFilter);
            }
            FilterProcedureNameList(LazyCreateSingleton<StatusHolder>.instance.procedureListFilter); // it also refresh the procedure list
        }

        private void OnTypeFilterValueChange(int value)
        {
            ProcedureType matchProcedureType;
            // Maps the toggle index to type flags; an index outside the enum falls back to all
            // three types.
            switch (value)
            {
                case (int)FilterModelType.AllProducts:
                    {
                        matchProcedureType = ProcedureType.PROC_3D | ProcedureType.PROC_2D | ProcedureType.PROC_AR;
                        break;
                    }
                case (int)FilterModelType.Products3D:
                    {
                        matchProcedureType = ProcedureType.PROC_3D;
                        break;
                    }
                case (int)FilterModelType.Products2D:
                    {
                        matchProcedureType = ProcedureType.PROC_2D;
                        break;
                    }
                case (int)FilterModelType.ProductsAR:
                    {
                        matchProcedureType = ProcedureType.PROC_AR;
                        break;
                    }
                default:
                    {
                        matchProcedureType = ProcedureType.PROC_3D | ProcedureType.PROC_2D | ProcedureType.PROC_AR;
                        break;
                    }
            }
            
            // Reloads only on a real change, so reselecting the option that matches the current
            // filter does no work.
            if (LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter != matchProcedureType)
            {
                LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = matchProcedureType;
                RefreshProcedures();
            }
        }

        private void RefreshToggles()
        {
            // Editor mode hides the type toggles and forces the filter to editorProceduresToShow,
            // PROC_2D by default.
            bool showTypeToggles = LazyCreateSingleton<StatusHolder>.instance.menuMode != MenuMode.Editor;
            if (procTypeToggles)
            {
                procTypeToggles.SetActive(showTypeToggles);
            }
            if (!showTypeToggles)
            {
                LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter = editorProceduresToShow;
            }

            if (showDraftsCheckbox)
            {
                // Any status filter other than Procedure means drafts are shown, so the checkbox
                // starts checked.
                showDraftsCheckbox.IsOn = (LazyCreateSingleton<StatusHolder>.instance.procedureStatusFilter != ProcedureStatusFilter.Procedure);
            }

            if (showDescriptionsCheckbox)
            {
                showDescriptionsCheckbox.IsOn = LazyCreateSingleton<StatusHolder>.instance.showProcedureDescription;
            }


            if (typeFilters != null)
            {
                // Moves the toggle group to the option matching the stored filter; a mix such as
                // PROC_3D | PROC_AR matches no case and leaves the group as it is.
                switch (LazyCreateSingleton<StatusHolder>.instance.procedureTypeFilter)
                {
                    case (ProcedureType.PROC_3D | ProcedureType.PROC_2D | ProcedureType.PROC_AR):
                        typeFilters.SetSelectedOption((int)FilterModelType.AllProducts, true);
                        break;
                    case ProcedureType.PROC_3D:
                        typeFilters.SetSelectedOption((int)FilterModelType.Products3D, true);
                        break;
                    case ProcedureType.PROC_2D:
                        typeFilters.SetSelectedOption((int)FilterModelType.Products2D, true);
                        break;
                    case ProcedureType.PROC_AR:
                        typeFilters.SetSelectedOption((int)FilterModelType.ProductsAR, true);
                        break;
                    default:
                        break;
                }
            }
        }

        private void SetHeader()
        {
            if (headerText == null)
            {
                return;
            }
            string text = "";
            // Uses the same mode keys as the top bar title, but without the menu suffix.
            switch (LazyCreateSingleton<StatusHolder>.instance.menuMode)
            {
                case MenuMode.Maintenance:
                    {
                        text = "MAINTENANCE";
                        break;
                    }
                case MenuMode.Training:
                    {
                        text = "TRAINING";
                        break;
                    }
                case MenuMode.Editor:
                    {
                        text = "EDITOR_2D";
                        break;
                    }
                case MenuMode.Troubleshooting:
                    {
                        text = "TROUBLESHOOTING";
                        break;
                    }
            }

            headerText.text = TextManager.Translate(text);
        }

        /// <summary>
        /// The values double as option indices of the type toggle group, compared as ints, so the
        /// order must match the group's options.
        /// </summary>
        private enum FilterModelType
        {
            AllProducts,
            Products3D,
            Products2D,
            ProductsAR,
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // Cells are recycled from the scroller's pool of prefab instances and re-initialized
            // for the procedure at dataIndex.
            ProcedureButton cellView = scroller.GetCellView(procedureButtonPrefab) as ProcedureButton;
            ProcedureInfo procedureInfo = (procedureInfosFiltered[dataIndex]);
            cellView.Init(procedureInfo);
            return cellView;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // The height comes from the measuring cell, so it reflects the width set in
            // PrepareSizeCalculationCell.
            return sizeCalculationCell.CalculateSize(procedureInfosFiltered[dataIndex]);
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return procedureInfosFiltered.Count;
        }

        public void RefreshView()
        {
            // After reloading, the scroller jumps back to the selected procedure if it is still in
            // the filtered list; when a filter has removed it, the position is left as the reload
            // set it.
            enhancedScroller.ReloadData();

            int index = procedureInfosFiltered.IndexOf(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure);

            //jump to the one selected, if it exists  
            if (index != -1)
            {
                enhancedScroller.JumpToDataIndex(index, 0f, 0f, true);
            }
        }

        public void ReloadData()
        {
            // Rebuilds the cells from the current list but keeps procedureInfosFiltered and does
            // not jump to the selection.
            enhancedScroller.ReloadData();            
        }
    }

    /// <summary>
    /// Despite its name it compares only the draft flag and puts drafts first: a draft x against a
    /// non-draft y gives -1. Two procedures with the same flag give 0, so the ThenBy keys decide
    /// their order.
    /// </summary>
    class ProcedureTypeComparer : IComparer<ProcedureInfo>
    {
        public int Compare(ProcedureInfo x, ProcedureInfo y)
        {
            if (x.draft == y.draft)
                return 0;
            if (x.draft) //x < y
                return -1;
            return 1; // x > y
        }
    }
}
