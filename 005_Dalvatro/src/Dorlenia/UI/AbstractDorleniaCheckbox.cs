/*
 * A button that acts as a checkbox, keeping a serialized on/off flag. Each click flips the flag,
 * redraws through UpdateGraphic and raises OnCheckboxValueChanged with the new value. Setting IsOn
 * from code redraws but raises no event.
 */
using Dalvatro;
using UnityEngine;
using UnityEngine.Events;

namespace Dorlenia.UI
{
    public abstract class AbstractDorleniaCheckbox : AbstractButton
    {

        [SerializeField]
        private bool isOn = false;

        public abstract string Text { get; set; }

        public UnityEvent<bool> OnCheckboxValueChanged;

        /// <summary>
        /// Updates display state based on IsOn value
        /// </summary>
        protected abstract void UpdateGraphic();

        public bool IsOn
        {
            get
            {
                return this.isOn;
            }
            set
            {
                this.isOn = value;

                this.UpdateGraphic();
            }
        }

        #region protected:

        /// <summary>
        /// Draws the serialized initial state and registers the toggle; OnDestroy removes that same
        /// listener.
        /// </summary>
        private void Awake()
        {
            this.UpdateGraphic();
            this.AddOnClickListener(UpdateStatus);
        }

        private void OnDestroy()
        {
            this.RemoveOnClickListener(UpdateStatus);
        }

        private void UpdateStatus()
        {
            this.isOn = !this.isOn;
            this.UpdateGraphic();
            OnCheckboxValueChanged.Invoke(this.isOn);
        }

        #endregion
    }
}
