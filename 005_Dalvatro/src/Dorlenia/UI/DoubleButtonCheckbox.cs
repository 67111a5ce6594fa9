/*
 * A checkbox drawn as two buttons, where only onButton is shown while on and only offButton while
 * off. Both forward click listeners, so a click on whichever is visible toggles the state. Text is
 * empty and ignores assignment.
 */
using Dalvatro;
using UnityEngine;
using UnityEngine.Events;

namespace Dorlenia.UI
{
    public class DoubleButtonCheckbox : AbstractDorleniaCheckbox
    {
        [SerializeField]
        private AbstractButton onButton = default;
        [SerializeField]
        private AbstractButton offButton = default;

        public override string Text
        {
            get { return null; }
            set { }
        }

        public override void AddOnClickListener(UnityAction action)
        {
            this.onButton.AddOnClickListener(action);
            this.offButton.AddOnClickListener(action);
        }

        public override void RemoveOnClickListener(UnityAction action)
        {
            this.onButton.RemoveOnClickListener(action);
            this.offButton.RemoveOnClickListener(action);
        }

        public override void SetInteractable(bool interactable = true)
        {
            this.onButton.SetInteractable(interactable);
            this.offButton.SetInteractable(interactable);
        }

        /// <summary>
        /// Reports onButton only; SetInteractable always sets both buttons alike.
        /// </summary>
        public override bool IsInteractable()
        {
            return this.onButton.IsInteractable();
        }

        protected override void UpdateGraphic()
        {
            this.onButton.gameObject.SetActive(this.IsOn);
            this.offButton.gameObject.SetActive(!this.IsOn);
        }
    }
}
