/*
 * Shows the current procedure title and runs an info checkbox that opens or closes a description
 * dropdown. The checkbox's value change goes to OpenCloseEdit, which sets both the checkbox and
 * the dropdown; the button label changes only through ChangeDropdownLabel.
 */
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class ProcedureNamePanel : SingleAccessPoint<ProcedureNamePanel>
    {
        [SerializeField] TMP_Text title;

        [SerializeField] AbstractDorleniaCheckbox procedureInfoButton;
        [SerializeField] GameObject infoDropdown;

        [SerializeField] TMP_Text infoButtonText;

        public override void Awake()
        {
            base.Awake();
            if (procedureInfoButton != null)
            {
                // The info button, dropdown and label are optional and are checked for null before
                // each use.
                procedureInfoButton.OnCheckboxValueChanged.AddListener(OpenCloseEdit);
            }
        }

        public void SetTitle(string new_title)
        {
            title.text = new_title;
        }

        public void SetDescriptionButton(bool show)
        {
            if (procedureInfoButton != null)
            {
                procedureInfoButton.gameObject.SetActive(show);
            }
        }

        public void ChangeDropdownLabel(bool isDescriptionOpen)
        {
            if (this.infoButtonText == null)
            {
                return;
            }
            if (isDescriptionOpen)
            {
                this.infoButtonText.text = TextManager.Translate("HIDE_INFO");
            }
            else
            {
                this.infoButtonText.text = TextManager.Translate("SHOW_INFO");
            }
        }

        public void OpenCloseEdit(bool open)
        {
            if (this.procedureInfoButton != null)
            {
                // Setting IsOn keeps the checkbox in step when OpenCloseEdit is called from code
                // rather than by the checkbox.
                this.procedureInfoButton.IsOn = open;
            }
            if (this.infoDropdown != null)
            {
                this.infoDropdown.SetActive(open);
            }
        }
    }
}
