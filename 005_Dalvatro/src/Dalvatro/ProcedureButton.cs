/*
 * A list cell for one procedure that shows its title, scene, description, type label, status
 * chips, action buttons and training progress, and sends a tap down a path chosen by the current
 * menu mode. Init stores the ProcedureInfo and calls RefreshCellView, which sets button
 * interactability and then runs SetTexts, SetChipsStatus, SetButtonsVisibility and SetProgress in
 * that order. SetChipsStatus fills the readyToStart and inProgress flags that SetProgress and
 * OnClickPlayButton read later. A click passes through a chain of popups (upgrade warning, resume
 * prompt, language choice, checklist question) before it reaches the player, the editor or the
 * datasheet page. Downloads and datasheet syncs run as SerialCoroutine chains that report progress
 * to a popup, and the choices made along the way are stored on the StatusHolder singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using static Dalvatro.AnimationEngine;
using EnhancedUI.EnhancedScroller;
using FrameS;
using TMPro;
using UnityEngine;

using Dorlenia;
using Dorlenia.UI;
using static Dorlenia.UI.PopupManager;
using static Dalvatro.PanelLanguage;

namespace Dalvatro {
    public class ProcedureButton : EnhancedScrollerCellView {

        /// <summary>
        /// Key used with PopupManager.GetPopup both when the language popup is opened and in its
        /// yes callback, so both lookups reach the same popup.
        /// </summary>
        public const string LANGUAGES_POPUP = "LanguagesPopup";

        /// <summary>
        /// Used without a null check in RefreshCellView, so it must be assigned on the prefab.
        /// </summary>
        [SerializeField] private AbstractButton mainButton;
        /// <summary>
        /// Given to the progress bar once in each Init, before the refresh sets any value.
        /// </summary>
        [SerializeField] private string percentFormat = "0%";

        [Header("Data")]
        [SerializeField] protected TMP_Text titleText;

        [SerializeField] protected TMP_Text sceneText;
        [SerializeField] protected TMP_Text descriptionText;
        [SerializeField] protected TMP_Text procedureTypeText;

        
        [Header("Procedure Status Chips")]
        //Panel holding small icon area at right of the main button (i.e. procedure required an update or it is a draft)
        [SerializeField] protected GameObject statusPanel;

        [SerializeField] GameObject chipDraft;
        [SerializeField] GameObject chipRequireUpdate;

        
        [Header("Procedure progress")]
        [SerializeField] protected GameObject progressArea;
        [SerializeField] private ProgressBar progressBar;

        
        [Header("Action Buttons")]
        [SerializeField] protected GameObject buttonsArea;
        [SerializeField] GameObject playButton;
        [SerializeField] GameObject deleteButton;
        /// <summary>
        /// Unlike playButton and deleteButton, this is an AbstractButton, so RefreshCellView can
        /// set whether it is interactable as well as whether it is visible.
        /// </summary>
        [SerializeField] AbstractButton downloadButton;
        
        /// <summary>
        /// Set only by Init; the refresh and click handlers read it without a null check, so Init
        /// must run first.
        /// </summary>
        protected ProcedureInfo procedureInfo;

        [Obsolete("check if a 'public get; private set' paradigm can be used instead")]
        public ProcedureInfo ProcedureInfo { get => procedureInfo; }

        /// <summary>
        /// Translation key for the scene line; its single argument is the procedure's scene name.
        /// </summary>
        const string scenePrefix = "SCENE_PROCEDURE";

        /// <summary>
        /// Written by SetChipsStatus on every refresh; both stay false outside Training mode, so
        /// other modes never treat a saved state as resumable.
        /// </summary>
        bool readyToStart, inProgress;

        #region overridanble methods

        /// <summary>
        /// Returns the prefab's current RectTransform height whatever the procedure; subclasses can
        /// override it to size the cell by content.
        /// </summary>
        public virtual float CalculateSize(ProcedureInfo procedureInfo) {
            return GetComponent<RectTransform>().rect.height;
        }


        /// <summary>
        /// Stores the procedure, sets the format and redraws, so a recycled cell shows the new
        /// procedure straight away.
        /// </summary>
        public void Init(ProcedureInfo procedureInfo) {
            this.procedureInfo = procedureInfo;

            if (progressBar != null)
                progressBar.SetProgressFormat(percentFormat);

            RefreshCellView();
        }

        void SetTexts(ProcedureInfo procedureInfo) {
            if (titleText)
                titleText.text = procedureInfo.displayName;

            if (sceneText) {
                // A 2D procedure has no scene, so its text is left empty; the next line then hides
                // the object because the text is empty.
                sceneText.text = (procedureInfo.procedureType == ProcedureType.PROC_2D) ? "" : TextManager.Translate(scenePrefix, new object[] { procedureInfo.sceneName });
                sceneText.gameObject.SetActive(!string.IsNullOrEmpty(sceneText.text));
            }

            if (descriptionText) {
                // The description shows only while StatusHolder.showProcedureDescription is set;
                // otherwise the empty text hides its object.
                descriptionText.text = LazyCreateSingleton<StatusHolder>.instance.showProcedureDescription ? procedureInfo.description : "";
                descriptionText.gameObject.SetActive(!string.IsNullOrEmpty(descriptionText.text));
            }

            if (procedureTypeText) {
                // Maps PROC_2D, PROC_3D and PROC_AR to short labels; any other type gets an empty
                // label, but the object stays active.
                procedureTypeText.text = (procedureInfo.procedureType == ProcedureType.PROC_2D) ? "2D" : (procedureInfo.procedureType == ProcedureType.PROC_3D) ? "3D" : (procedureInfo.procedureType == ProcedureType.PROC_AR) ? "AR" : "";
            }
        }

        
        /// <summary>
        /// Works from the data alone, without touching the chip objects: true when a chip is
        /// assigned and its flag is set, e.g. chipDraft assigned and draft true.
        /// </summary>
        protected virtual bool IsAnyChipVisible(ProcedureInfo procedureInfo) {
            return (chipDraft != null && procedureInfo.draft)
                || (chipRequireUpdate != null && procedureInfo.requireUpgrade);
        }
        
        protected virtual void SetChipsStatus() {
            bool isTraining = LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training;

            if (chipDraft) {
                chipDraft.SetActive(procedureInfo.draft);
            }

            var playStatus = procedureInfo.GetTrainingPlayStatus();

            // Both flags need Training mode; in Maintenance or Editor mode a ready or in_progress
            // status leaves them false.
            readyToStart = isTraining && playStatus == ExecutionStatus.ready;
            inProgress = isTraining && playStatus == ExecutionStatus.in_progress;
            
            if (chipRequireUpdate) {
                chipRequireUpdate.SetActive(procedureInfo.requireUpgrade);
            }

            // Reads activeSelf after the SetActive calls above, so it reflects the flags just
            // applied; a chip that is not assigned counts as hidden.
            bool anyChipVisible = (chipDraft && chipDraft.activeSelf)
                || (chipRequireUpdate && chipRequireUpdate.activeSelf);

            // statusPanel is a separate position anchored to the rhs of the main button
            // which is only displayed when any chip is visible i.e. there is some status-related notice to be displayed
            if (statusPanel) {
                statusPanel.SetActive(anyChipVisible);
            }
        }

        /// <summary>
        /// Reduces to placement || !availableOffline: shown for editor 2D procedures (play and
        /// delete) or for any procedure not yet offline (download). Example: a 3D procedure in
        /// Training with availableOffline false gives true, and once it is downloaded gives false.
        /// </summary>
        protected virtual bool IsButtonAreaVisible(ProcedureInfo procedureInfo) {
            if (buttonsArea == null) return false;

            bool playButtonPlacement = LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor && procedureInfo.procedureType == ProcedureType.PROC_2D;
            return !procedureInfo.availableOffline && !playButtonPlacement || playButtonPlacement;
        }
        
        void SetButtonsVisibility() {
            // Same condition as playButtonPlacement in IsButtonAreaVisible; the two must stay in
            // step or the area could show with no button in it.
            bool isEditorProcedure = LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor && procedureInfo.procedureType == ProcedureType.PROC_2D;

            if (playButton) {
                playButton.SetActive(isEditorProcedure);
            }

            if (deleteButton) {
                deleteButton.SetActive(isEditorProcedure);
            }

            if (downloadButton) {
                // Download is offered only for procedures not stored offline, and never together
                // with the editor play and delete pair.
                downloadButton.gameObject.SetActive(!procedureInfo.availableOffline && !isEditorProcedure);
            }

            if (buttonsArea) {
                buttonsArea.SetActive(IsButtonAreaVisible(procedureInfo));
            }
        }

        protected virtual bool IsProgressVisible(ProcedureInfo procedureInfo) {
            bool isInProgress = procedureInfo.GetTrainingPlayStatus() == ExecutionStatus.in_progress;
            // True only with progressArea assigned, an in_progress status and Training mode.
            return progressArea != null & isInProgress && LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training;
        }

        void SetProgress() {
            // Ends true only for an in-progress or ready-to-start procedure in Training mode;
            // every other case hides the progress area.
            bool isOn = false;
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training) {
                if (inProgress) {
                    isOn = true;
                    // The saved status is kept per instance, keyed by currentInstanceGuid, and
                    // stored as JSON that Unity's JsonUtility parses into flow counters.
                    string statusFilePath = procedureInfo.GetLocalProgressFilePath(procedureInfo.currentInstanceGuid);
                    string serializedAnimationStatus = File.ReadAllText(statusFilePath);
                    SerializableAnimationStatus animationStatus = JsonUtility.FromJson<SerializableAnimationStatus>(serializedAnimationStatus);
                    float progress = 0;
                    // Progress is the share of flows reached, e.g. curFlowNumber 3 of
                    // maxFlowNumber 12 gives 0.25; a zero maximum skips the division and leaves 0.
                    if (animationStatus.maxFlowNumber != 0) {
                        progress = 1f * animationStatus.curFlowNumber / animationStatus.maxFlowNumber;
                        isOn = true;
                    }

                    if (progressBar)
                        progressBar.SetProgress(progress);
                }

                // A procedure ready to start shows an empty bar instead of hiding the area.
                if (readyToStart) {
                    isOn = true;
                    
                    if (progressBar)
                        progressBar.SetProgress(0);
                }
            }

            SetProgressUI(isOn);
        }
        /// <summary>
        /// Virtual so subclasses can change how the on/off state is shown; by default it only
        /// toggles progressArea.
        /// </summary>
        protected virtual void SetProgressUI(bool isOn) {
            if (progressArea){
                progressArea.SetActive(isOn);
            }
        }
        #endregion

        public override void RefreshCellView() {

            base.RefreshCellView();

            // Tappable when the procedure is stored offline or the user is online, and in Editor
            // mode only for 2D procedures. Example: offline mode with a procedure not downloaded
            // gives false; Editor mode with a 3D procedure gives false.
            bool mainButtonInteractible = (procedureInfo.availableOffline || !LazyCreateSingleton<UserManager>.instance.offlineMode) 
                                       && (LazyCreateSingleton<StatusHolder>.instance.menuMode != MenuMode.Editor || procedureInfo.procedureType == ProcedureType.PROC_2D);

            mainButton.SetInteractable(mainButtonInteractible);
            if (downloadButton) {
                // The download button shares this state, so it is disabled in offline mode too.
                downloadButton.SetInteractable(mainButtonInteractible);
            }
            // Order matters: SetChipsStatus sets readyToStart and inProgress before SetProgress
            // reads them.
            SetTexts(procedureInfo);
            SetChipsStatus();
            SetButtonsVisibility();
            SetProgress();
        }

        public void OnClickProcedureButton() {
            // A procedure that needs an upgrade shows a warning first, and OpenProcedure runs only
            // when the user confirms with ok.
            if (procedureInfo.requireUpgrade) {
                PopupManager.mainPopup.Open("WARNING_NEW_PROC_FORMAT", PopupType.alert)
                            .AddEventHandler(PopupManager.PopupEventType.ok, OpenProcedure);
            } else {
                OpenProcedure();
            }
        }

        void OpenProcedure() {
            // Stored in StatusHolder before branching, so every mode's path starts with this
            // procedure selected.
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure = procedureInfo;

            // Any mode not listed here does nothing.
            switch (LazyCreateSingleton<StatusHolder>.instance.menuMode) {
                case MenuMode.Training:
                    OnClickPlayButton();

                    break;
                case MenuMode.Maintenance:
                    UpdateAndShowDatasheets();
                    break;
                case MenuMode.Editor:
                    GenericSettings<Dalvatro_AppSettings>.instance.GotoEditor();
                    break;
            }
        }

        public void OnClickPlayButton() {
            LazyCreateSingleton<StatusHolder>.instance.selectedProcedure = procedureInfo;
            // In Editor mode saved training state is ignored and the flow goes straight to
            // language selection.
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Editor) {
                CheckAvailableLanguages();
            } else {

                if (inProgress) {
                    // When fenlezaCustomApp is set, a saved state is resumed without asking.
                    if (!GenericSettings<Configuration>.instance.fenlezaCustomApp)
                        ShowResumePopup();
                    else
                        ResumeProcedure();
                } else {
                    CheckAvailableLanguages();
                }

            }
        }

        /// <summary>
        /// Yes resumes the saved state; no discards it through CreateNewProcedureStatus and starts
        /// again.
        /// </summary>
        private void ShowResumePopup() {
            PopupManager.mainPopup.yesAction += ResumeProcedure;
            PopupManager.mainPopup.noAction += CreateNewProcedureStatus;
            PopupManager.mainPopup.Open("RESUME_SAVED_STATE_MESSAGE", PopupType.multiple, false, true);
        }

        void CreateNewProcedureStatus() {
            // Deletes the saved status and clears the instance id, then refreshes so the cell
            // stops showing progress before language selection goes on.
            procedureInfo.DeleteLocalStatus(procedureInfo.currentInstanceGuid);
            procedureInfo.currentInstanceGuid = null;
            RefreshCellView();
            CheckAvailableLanguages();
        }

        void CheckAvailableLanguages() {
            // If the interface language is one of the procedure's languages it is used with no
            // popup; otherwise the user picks from the procedure's list.
            string preferredLanguage = GetCurrentSetLanguage();

            if (procedureInfo.languages.Contains(preferredLanguage)) {
                LazyCreateSingleton<StatusHolder>.instance.selectedLanguageCode = preferredLanguage;

                StartProcedure();
            } else {
                PopupInstance popup = PopupManager.GetPopup(LANGUAGES_POPUP);
                // Passing true includes inactive children, so the dropdown is found even while the
                // popup is still closed.
                InitializerDropdownAllLanguages initializer = popup.GetComponentInChildren<InitializerDropdownAllLanguages>(true);
                if (initializer != null) {
                    initializer.SetOptions(procedureInfo.languages);
                    initializer.Init();
                }

                popup.yesAction += ChooseLanguageCallback;
                
                // With exactly one language the singular message is shown; with more, the plural
                // one.
                popup.Open(
                    procedureInfo.languages.Count > 1 ? "PROCEDURE_AVAILABLE_LANGUAGES" : "PROCEDURE_ONLY_AVAILABLE_LANGUAGE",
                    PopupType.choice
                );
            }
        }

        void ChooseLanguageCallback() {
            // If no dropdown is found, selectedLanguageCode keeps its previous value and the
            // procedure still starts.
            var initializer = PopupManager.GetPopup(LANGUAGES_POPUP).GetComponentInChildren<InitializerDropdownAllLanguages>(true);
            if (initializer != null)
                LazyCreateSingleton<StatusHolder>.instance.selectedLanguageCode = initializer.GetValue();

            StartProcedure();
        }

        void StartProcedure()
        {
            // Both flags are reset for a fresh start; ResumeProcedure instead sets the resume flag
            // to true.
            LazyCreateSingleton<StatusHolder>.instance.resumeSavedProcedureStatus = false;
            LazyCreateSingleton<StatusHolder>.instance.useChecklist = false;

            bool hasChecklist = procedureInfo.hasChecklist;
            // The checklist question appears only in Training mode for procedures that have a
            // checklist; answering yes sets useChecklist before playing.
            if (LazyCreateSingleton<StatusHolder>.instance.menuMode == MenuMode.Training & hasChecklist ) {
                var checklistPopup = PopupManager.GetPopup("EnableChecklist");
                
                checklistPopup.yesAction += EnableChecklistAndPlay;
                checklistPopup.noAction += PlayProcedure;
                
                checklistPopup.Open( "PLAY_WITH_CHECKLIST_QUESTION", PopupType.multiple);
            } else {
                PlayProcedure();
            }
        }

        void EnableChecklistAndPlay() {
            LazyCreateSingleton<StatusHolder>.instance.useChecklist = true;
            PlayProcedure();
        }

        void ResumeProcedure() {
            LazyCreateSingleton<StatusHolder>.instance.resumeSavedProcedureStatus = true;
            LazyCreateSingleton<StatusHolder>.instance.useChecklist = false;
            PlayProcedure();
        }

        void PlayProcedure() {
            GenericSettings<Dalvatro_AppSettings>.instance.GoToPlayer();
        }

        public void UpdateAndShowDatasheets() {
            // In offline mode no sync is tried and the datasheet page opens directly.
            if (LazyCreateSingleton<UserManager>.instance.offlineMode) {
                SingleAccessPoint<PageManager>.instance.SetPageByName("DatasheetSelection");
            } else {
                // The steps added to waitChain run one after another, and the chain is the
                // percentage provider for the progress popup.
                var waitChain = new SerialCoroutine();

                // Assets are fetched first only when the procedure is not stored offline; a null
                // downloader stops here with an alert and nothing runs.
                if (!procedureInfo.availableOffline) {
                    // first download procedure assets
                    var procedureDownloader = GetProcedureDownlader();
                    if (procedureDownloader == null) {
                        PopupManager.mainPopup.Open("UNSUPPORTED_PROCEDURE_TYPE", PopupType.alert);
                        return;
                    }
                    waitChain.AddChildCoroutine(procedureDownloader.SetWeight(9));
                }

                // then download latest datasheets
                waitChain.AddChildCoroutine(new SyncRemoteDatasheets(procedureInfo, false, false));
                PopupManager.mainPopup.Open("REFRESHING_DATASHEETS", PopupType.progress).setPercentageProvider(waitChain);

                // On success the progress popup closes and the datasheet page opens; on failure an
                // alert is opened instead and the page does not change.
                waitChain.successEvent += () => {
                    PopupManager.mainPopup.Close();
                    SingleAccessPoint<PageManager>.instance.SetPageByName("DatasheetSelection");
                    
                };
                waitChain.failureEvent += (_, _) => {
                    PopupManager.mainPopup.Open("DATASHEET_DOWNLOAD_ERROR", PopupType.alert);
                    
                };

                waitChain.Run(false);
            }
        }

        public void OnClickDownloadButton() {
            var procedureDownloader = GetProcedureDownlader();
            if (procedureDownloader != null) {
                var serial = new SerialCoroutine();
                serial.AddChildCoroutine(procedureDownloader.SetWeight(9));
                // Datasheets are synced too only when the logged user has checklist set, the
                // procedure has a checklist and SyncRemoteDatasheets.IsAvailable() returns true.
                if (LazyCreateSingleton<UserManager>.instance.loggedUser.checklist && procedureInfo.hasChecklist && SyncRemoteDatasheets.IsAvailable()) {
                    serial.AddChildCoroutine(new SyncRemoteDatasheets(procedureInfo, true, false));
                }
                
                PopupManager.mainPopup.Open("GENERIC_WAIT", PopupType.progress)
                            .setPercentageProvider(serial);
                
                // After success the cell redraws from the procedure's current state, for example
                // its availableOffline flag.
                serial.successEvent += () => { 
                    PopupManager.mainPopup.Close(); 
                    RefreshCellView(); 
                };
                serial.failureEvent += (_, _) => { 
                    PopupManager.mainPopup.Open("ERROR_DOWNLOADING_PROCEDURE_ASSETS", PopupType.alert); 
                };

                serial.Run(false);
            } else {
                PopupManager.mainPopup.Open("UNSUPPORTED_PROCEDURE_TYPE", PopupType.alert);
            }
        }

        /// <summary>
        /// Both callers treat a null result as an unsupported procedure type and show
        /// UNSUPPORTED_PROCEDURE_TYPE.
        /// </summary>
        protected BaseCoroutine GetProcedureDownlader() {
            return SingleAccessPoint<SynchronizationManager>.instance.downloaderConfiguration
                    .DownloadProcedureAssets(procedureInfo);
        }

        /// <summary>
        /// The message is the DELETE_PROCEDURE translation with the display name filled in; yes
        /// runs YesDelete and no runs NoDelete.
        /// </summary>
        public void OnClickDeleteButton() {
            PopupManager.mainPopup.yesAction += YesDelete;
            PopupManager.mainPopup.noAction += NoDelete;
            string message = TextManager.Translate("DELETE_PROCEDURE", new object[] { procedureInfo.displayName });
            PopupManager.mainPopup.Open( message, PopupType.choice);
        }

        protected virtual void YesDelete() {
            // Deletion goes through the procedure uploader and the selected model, and the result
            // comes back through OnSuccessDelete or OnFailDelete.
            ProcedureUtilities.DeleteProcedure(SingleAccessPoint<ProcedureManager>.instance.procedureUploader, procedureInfo, LazyCreateSingleton<StatusHolder>.instance.selectedModel, OnSuccessDelete, OnFailDelete);
        }

        protected virtual void OnSuccessDelete() {
            // The procedure is removed from the selected model's list, then the selection page
            // opens.
            LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos.Remove(procedureInfo);
            SingleAccessPoint<PageManager>.instance.SetPageByName("ProcedureSelection");
        }
        
        /// <summary>
        /// Failure also returns to ProcedureSelection but leaves the model's list as it was.
        /// </summary>
        protected virtual void OnFailDelete() {
            SingleAccessPoint<PageManager>.instance.SetPageByName("ProcedureSelection");
        }

        /// <summary>
        /// Empty by default; virtual so subclasses can react to a cancelled delete.
        /// </summary>
        protected virtual void NoDelete() {
        }
    }
}
