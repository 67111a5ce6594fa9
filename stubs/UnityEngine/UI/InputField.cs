// Stand-in for the Unity engine's InputField (UnityEngine.UI): setting text raises onValueChanged (not
// SetTextWithoutNotify) and shows it in the text component; editing ends, raising onEndEdit, on submit, on
// deselect or on DeactivateInputField.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";

        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public ContentType contentType { get; set; }
        public bool isFocused { get; private set; }

        public string text { get => m_Text; set => Set(value, true); }

        public void SetTextWithoutNotify(string input) => Set(input, false);

        /// <summary>
        /// No character validation or limit is applied. Unity filters new text by contentType and
        /// onValidateInput.
        /// </summary>
        void Set(string value, bool notify)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            UpdateLabel();
            if (notify) onValueChanged.Invoke(value);
        }

        /// <summary>Shows the text (masked for a password) in the text component, and the placeholder when it is empty.</summary>
        void UpdateLabel()
        {
            if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }

        public void ActivateInputField() { if (IsActive() && IsInteractable()) isFocused = true; }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { if (isFocused) DeactivateInputField(); else ActivateInputField(); }
    }
}
