/*
 * Scroller cell for one datasheet: it shows the datasheet's form values, start date, language
 * flag, status chip and progress, and starts the procedure player when pressed. Init stores the
 * datasheet and calls RefreshCellView, which sets button interactability from the user's role and
 * the datasheet status, then fills texts, chip and progress. OnClickPlayButton writes the
 * datasheet, instance id and language into StatusHolder. It then chooses approval, resume or a
 * fresh start by status, and each of these ends in the same jump to the player.
 */
using System.Linq;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using TMPro;
using Dorlenia;
using Dorlenia.UI;
using FrameS;

namespace Dalvatro
{
    public class DatasheetButton : EnhancedScrollerCellView
    {
        [SerializeField]
        private AbstractButton mainButton;
        [Header("Data")]
        [SerializeField]
        protected TMP_Text titleText;
        [SerializeField]
        protected TMP_Text dateText;
        [SerializeField]
        protected LanguageFlagLabel languageLabel;
        [Header("Status Chips")]
        [SerializeField]
        private GameObject chipGO;
        [SerializeField]
        private TMP_Text chipText;
        [Header("Progress")]
        [SerializeField]
        protected GameObject progressArea;
        [SerializeField]
        private ProgressBar progressBar;
        /// <summary>
        /// Set by Init; RefreshCellView and the click handler read it, so Init must run first.
        /// </summary>
        protected DatasheetData datasheetData;

        /// <summary>
        /// Ignores its argument and returns the cell's current rect height, so every cell reports
        /// the same size unless a subclass overrides it.
        /// </summary>
        public virtual float CalculateSize(DatasheetData datasheetData)
        {
            return GetComponent<RectTransform>().rect.height;
        }

        public void Init(DatasheetData datasheetData)
        {
            this.datasheetData = datasheetData;
            RefreshCellView();
        }

        /// <summary>
        /// Builds one "label: value" line for each entry of the selected procedure's form, in form
        /// order, looking up each entry's valueKey among the datasheet parameters; entries with no
        /// matching parameter add no line. Example: entries Line and Batch with parameters Line=A
        /// and Batch=7 give "Line: A\nBatch: 7".
        /// </summary>
        protected virtual string GetText(DatasheetData datasheetData)
        {
            System.Collections.Generic.List<ProcedureInfo.DatasheetFormEntry> form = StatusHolder.instance.selectedProcedure.datasheetForm.form;
            
            string text = "";
            bool isFirst = true;
            foreach (ProcedureInfo.DatasheetFormEntry param in form)
            {
                var dataKeyValue = datasheetData.metadata.parameter.FirstOrDefault(x => x.key == param.valueKey);
                if (dataKeyValue != null)
                {
                    if (!isFirst)
                    {
                        text += "\n";
                    }
                    text += param.label + ": " + dataKeyValue.value;
                }
                isFirst = false;
            }

            return text;
        }

        private void SetTexts(DatasheetData datasheetData)
        {
            if (titleText)
            {
                titleText.text = GetText(datasheetData);
            }
            if (dateText)
            {
                // A creation_date of 0 means no date, so the date label is hidden.
                if (datasheetData.creation_date == 0)
                {
                    dateText.gameObject.SetActive(false);
                }
                else
                {
                    dateText.gameObject.SetActive(true);
                    // creation_date is read as a Unix timestamp and shown through the
                    // DATASHEET_START_DATE translation.
                    System.DateTime dateTime = TimeUtility.UnixTimeStampToDateTime(datasheetData.creation_date); 
                    dateText.text = TextManager.Translate("DATASHEET_START_DATE", TimeUtility.FormatDate(dateTime));
                }
            }
            if (languageLabel)
            {

                string languageCode = datasheetData.metadata.language;
                // A missing language code or a null dictionary entry hides the flag label; the
                // return only ends SetTexts, because this is its last block.
                if (string.IsNullOrEmpty(languageCode) || GenericSettings<LanguageDatabase>.instance.languageDictionary[languageCode] == null)
                {
                    languageLabel.gameObject.SetActive(false);
                    return;
                }
                else
                {
                    languageLabel.gameObject.SetActive(true);
                }
                languageLabel.SetLanguageText(GenericSettings<LanguageDatabase>.instance.languageDictionary[languageCode].languageName);
                languageLabel.SetFlagSprite(GenericSettings<LanguageDatabase>.instance.languageDictionary[languageCode].flagIcon);
            }

        }

        /// <summary>
        /// Hides the chip first, then shows it only for the four mapped statuses; any other status,
        /// such as aborted or completed, leaves it hidden and the chip text unchanged.
        /// </summary>
        protected virtual void SetChipsStatus()
        {
            if (chipGO)
            {
                chipGO.SetActive(false);
            }

            string chipKey = null;
            switch (datasheetData.status)
            {
                case ExecutionStatus.in_progress:
                    chipKey = "INPROGRESS_CHIP";
                    break;
                case ExecutionStatus.to_validate:
                    chipKey = "TOVALIDATE_CHIP";
                    break;
                case ExecutionStatus.to_sign:
                    chipKey = "TOSIGN_CHIP";
                    break;
                case ExecutionStatus.ready:
                    chipKey = "READY_CHIP";
                    break;
            }
            if (chipGO)
            {
                chipGO.SetActive(chipKey != null);
            }
            if (chipText && chipKey != null)
            {
                chipText.text = TextManager.Translate(chipKey);
            }
        }


        /// <summary>
        /// Progress is shown only while the datasheet is in progress or waiting for validation.
        /// </summary>
        protected virtual bool IsProgressVisible(DatasheetData datasheetData)
        {
            return datasheetData.status == ExecutionStatus.in_progress || datasheetData.status == ExecutionStatus.to_validate;
        }

        private void SetProgress()
        {
            if (progressBar)
            {
                // The bar value is always updated, even when the area is about to be hidden.
                progressBar.SetProgress(datasheetData.metadata.floatProgress);
            }
            if (progressArea)
            {
                progressArea.SetActive(IsProgressVisible(datasheetData));
            }
        }

        /// <summary>
        /// A supervisor who is online can open every datasheet except aborted and completed ones;
        /// other users, or supervisors in offline mode, can open only ready or in-progress
        /// datasheets.
        /// </summary>
        public override void RefreshCellView()
        {
            base.RefreshCellView();
            bool interactable;
            if (LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole && !LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                interactable = datasheetData.status != ExecutionStatus.aborted && datasheetData.status != ExecutionStatus.completed;
            }
            else
            {
                interactable = (datasheetData.status == ExecutionStatus.ready || datasheetData.status == ExecutionStatus.in_progress);
            }
            mainButton.SetInteractable(interactable);
            SetTexts(datasheetData);

            SetChipsStatus();
            SetProgress();
        }

        /// <summary>
        /// Stores the selection before routing, so StatusHolder holds this datasheet even when the
        /// approval path then refuses a non-supervisor.
        /// </summary>
        public void OnClickPlayButton()
        {
            StatusHolder.instance.selectedDatasheet = datasheetData;
            StatusHolder.instance.selectedProcedure.currentInstanceGuid = datasheetData.uid;
            string language = datasheetData.metadata.language;
            // The datasheet's own language is used only if the procedure lists it; otherwise the
            // procedure's default language is used.
            if (StatusHolder.instance.selectedProcedure.languages.Contains(language))
            {
                StatusHolder.instance.selectedLanguageCode = language;
            }
            else
            {
                StatusHolder.instance.selectedLanguageCode = StatusHolder.instance.selectedProcedure.defaultLanguage;
            }

            // to_sign and to_validate go to approval, in_progress resumes, and every other status,
            // for example ready, starts from scratch.
            if (datasheetData.status == ExecutionStatus.to_sign || datasheetData.status == ExecutionStatus.to_validate) StartProcedureForApproval();
            else if (datasheetData.status == ExecutionStatus.in_progress) ResumeProcedure();
            else StartProcedure();
        }

        /// <summary>
        /// Approval needs the supervisor role; without it an alert opens and the player is not
        /// started.
        /// </summary>
        private void StartProcedureForApproval()
        {
            if (!LazyCreateSingleton<UserManager>.instance.loggedUser.supervisorRole)
            {
                PopupManager.mainPopup.Open("PROCEDURE_APPROVAL_REQUIRE_SUPERVISOR", PopupManager.PopupType.alert);
                return;
            }

            // Approval opens the saved state, in the same way as resuming.
            StatusHolder.instance.resumeSavedProcedureStatus = true;
            PlayProcedure();
        }

        private void StartProcedure()
        {
            // A fresh start tells the player not to load a saved state.
            StatusHolder.instance.resumeSavedProcedureStatus = false;
            PlayProcedure();
        }

        private void ResumeProcedure()
        {
            StatusHolder.instance.resumeSavedProcedureStatus = true;
            PlayProcedure();
        }

        /// <summary>
        /// Every route ends here after setting resumeSavedProcedureStatus, which the player reads.
        /// </summary>
        private void PlayProcedure()
        {
            Dalvatro_AppSettings.instance.GoToPlayer();
        }
    }
}
