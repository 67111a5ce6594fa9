/*
 * Checkbox whose click listeners and interactable state are delegated to a wrapped AbstractButton,
 * while it draws its own state: the check icon is shown only when IsOn, and an optional toggle
 * graphic is tinted with the on, off or disabled colour.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.NetworkInformation;
using Zallevel;
using Dalvatro;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorlenia.UI;

namespace Dorlenia.UI
{
    public class DorleniaCheckbox : AbstractDorleniaCheckbox
    {
        [SerializeField]
        private AbstractButton button;
        [SerializeField]
        private TMP_Text textTMP;
        [SerializeField]
        private Graphic image;
        [SerializeField]
        private Graphic checkIcon;
        [SerializeField]
        private Color colorGraphicOn;
        [SerializeField]
        private Color colorGraphicOff;
        [SerializeField]
        private Color colorGraphicDisabled;
        [SerializeField]
        private Graphic toggleGraphic;

        public override string Text { get { return textTMP.text; } set { textTMP.text = value; } }
        public Graphic Image { get => image; set => image = value; }
        public Graphic CheckIcon => checkIcon;

        /// <summary>
        /// The disabled colour wins over on/off whenever the button is not interactable; the check
        /// icon follows IsOn whatever the interactable state.
        /// </summary>
        protected override void UpdateGraphic ()
        {
            checkIcon.gameObject.SetActive(IsOn);
            if (toggleGraphic != null)
            {
                if (button.IsInteractable())
                    toggleGraphic.color = IsOn ? colorGraphicOn : colorGraphicOff;
                else
                    toggleGraphic.color = colorGraphicDisabled;
            }
        }

        public override void AddOnClickListener ( UnityEngine.Events.UnityAction action )
        {
            button.AddOnClickListener(action);
        }

        public override void RemoveOnClickListener ( UnityEngine.Events.UnityAction action )
        {
            button.RemoveOnClickListener(action);
        }

        /// <summary>
        /// UpdateGraphic runs after the button change so the disabled tint appears or clears at
        /// once instead of waiting for the next IsOn change.
        /// </summary>
        public override void SetInteractable ( bool interactable = true )
        {
            button.SetInteractable(interactable);
        UpdateGraphic();
        }

        public override bool IsInteractable ()
        {
            return button.IsInteractable();
        }
    }

}
