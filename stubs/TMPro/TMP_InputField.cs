// Stand-in for the TextMeshPro asset's input field (TMPro): setting text raises onValueChanged (not
// SetTextWithoutNotify) and shows it in the text component; editing ends, raising onEndEdit, on submit, on
// deselect or on DeactivateInputField.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        int caret;

        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        /// <summary>
        /// Only stored here; in TMPro, setting it also sets inputType and related settings, so
        /// ContentType.Password alone masks nothing in this stub.
        /// </summary>
        public ContentType contentType { get; set; }
        public InputType inputType { get; set; }
        public bool multiLine { get; set; }
        public bool isFocused { get; private set; }

        public int caretPosition { get => caret; set => caret = Mathf.Clamp(value, 0, m_Text.Length); }
        public int stringPosition { get => caretPosition; set => caretPosition = value; }

        public string text { get => m_Text; set => Set(value, true); }

        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string value, bool notify)
        {
            value ??= "";
            if (m_Text == value) return;
            m_Text = value;
            caretPosition = caret;
            ForceLabelUpdate();
            if (notify) onValueChanged.Invoke(value);
        }

        /// <summary>Shows the text (masked for a password) in the text component, and the placeholder when it is empty.</summary>
        public void ForceLabelUpdate()
        {
            if (textComponent != null) textComponent.text = inputType == InputType.Password ? new string('*', m_Text.Length) : m_Text;
            if (placeholder != null) placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() { base.OnEnable(); ForceLabelUpdate(); }

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable()) return;
            isFocused = true;
            caretPosition = m_Text.Length;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); onSelect.Invoke(m_Text); ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); onDeselect.Invoke(m_Text); base.OnDeselect(eventData); }
        public virtual void OnSubmit(BaseEventData eventData) { if (isFocused) DeactivateInputField(); else ActivateInputField(); }
    }
}
