/*
 * Drives the editor's top bar. It sets the procedure title, the draft label and the info-button
 * text, and it runs two dropdowns (edit and save) whose open and close buttons swap visibility
 * with them. CloseDropdown lets outside code close whichever of the two it holds, and OnBack
 * forwards to an inspector-wired event. CheckProcedureStatus asks through the main popup whether
 * to save a dirty procedure before going home. Yes saves first and then goes home; No goes home
 * directly.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Dorlenia;
using UI = Dorlenia.UI;

namespace Dalvatro
{
    public class EditorTopbar : SingleAccessPoint<EditorTopbar>
    {
        public UnityEvent onBackEvent;

        [Header("Procedure")]
        [SerializeField]
        TMP_Text title;
        [SerializeField]
        GameObject editOpenButton;
        [SerializeField]
        GameObject editCloseButton;
        [SerializeField]
        GameObject editDropdown;
        [SerializeField]
        GameObject draftText;
        [SerializeField]
        TMP_Text infoButtonText;

        [Header("Corner Buttons")]
        [SerializeField]
        GameObject editorButtons;
        [SerializeField]
        GameObject saveOpenButton;
        [SerializeField]
        GameObject saveCloseButton;
        [SerializeField]
        GameObject saveDropdown;

        public void SetProcedureName(string new_title)
        {
            title.text = new_title;
        }

        public void SetDraftVisibility(bool visible)
        {
            // The draft label is optional; if it is not assigned, the call does nothing.
            if (draftText)
            {
                draftText.SetActive(visible);
            }
        }

        /// <summary>
        /// Returns true only when the argument is the edit or the save dropdown and that dropdown
        /// was closed. Null or any other object returns false.
        /// </summary>
        public bool CloseDropdown(GameObject dropdownToClose)
        {
            if (dropdownToClose != null)
			{
				if(dropdownToClose == editDropdown)
				{
					OpenCloseEdit(false);
					return true;
				}
				else if(dropdownToClose == saveDropdown)
				{
					OpenCloseSave(false);
					return true;
				}
			}
            return false;
        }

        public void OnBack()
        {
            onBackEvent?.Invoke();
        }

        /// <summary>
        /// The open and close buttons are always set opposite to each other, so exactly one of them
        /// is visible.
        /// </summary>
        void OpenCloseEdit(bool open)
        {
            editDropdown.SetActive(open);
            editOpenButton.SetActive(!open);
            editCloseButton.SetActive(open);
        }

        void OpenCloseSave(bool open)
        {
            saveDropdown.SetActive(open);
            saveOpenButton.SetActive(!open);
            saveCloseButton.SetActive(open);
        }

        public void ChangeDropdownLabel(bool isDescriptionOpen)
        {
            // Without an assigned info text, the label is left untouched.
            if (infoButtonText == null)
                return;

            if (isDescriptionOpen)
            {
                infoButtonText.text = TextManager.Translate("HIDE_INFO");
            }
            else
            {
                infoButtonText.text = TextManager.Translate("SHOW_INFO");
            }
        }

        void CheckProcedureStatus()
        {
            if (StatusHolder.instance.procedureDirty == true)
            {
                // Both handlers are attached to the shared main popup before it opens with the
                // multiple-choice type.
                UI.PopupManager.mainPopup.yesAction += OnClickYes;
                UI.PopupManager.mainPopup.noAction += OnClickNo;
                UI.PopupManager.mainPopup.Open("ASK_SAVE_PROCEDURE_ON_BACK", UI.PopupManager.PopupType.multiple);
            }
            else
            {
                OnClickNo();
            }
        }

        protected virtual void OnClickYes()
        {
            // The procedure is checked and updated first. It is then saved with GotoHome as the
            // completion callback, so navigation home follows the save instead of happening at
            // once.
            ProcedureUtilities.CheckAndUpdateProcedure(StatusHolder.instance.selectedProcedure, ProcedureManager.instance.anim);
            ProcedureUtilities.SaveProcedure(ProcedureManager.instance.procedureUploader, StatusHolder.instance.selectedProcedure, ProcedureManager.instance.anim, GenericSettings<Dalvatro_AppSettings>.instance.GotoHome);
        }

        protected virtual void OnClickNo()
        {
            GenericSettings<Dalvatro_AppSettings>.instance.GotoHome();
        }
    }
}
