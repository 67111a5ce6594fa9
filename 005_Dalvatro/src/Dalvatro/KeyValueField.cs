/*
 * Pairs a label with a TMP input field and wraps the field's text, so callers can set it with or
 * without raising the field's change events.
 */
using TMPro;
using UnityEngine;

namespace Dalvatro
{
    public class KeyValueField : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text keyText;
        [SerializeField]
        private TMP_InputField valueField;

        public void SetKey(string key)
        {
            keyText.text = key;
        }

        public void SetValue(string value, bool withoutNotify = true)
        {
            // SetTextWithoutNotify changes the text without invoking onValueChanged, while
            // assigning text does invoke it. The default here is the silent path.
            if (withoutNotify)
                valueField.SetTextWithoutNotify(value);
            else
                valueField.text = value;
        }

        public string GetValue()
        {
            return valueField.text;
        }

        /// <summary>
        /// Gives callers the field itself, so they can add listeners or change settings that this
        /// wrapper does not cover.
        /// </summary>
        public TMP_InputField GetInputField()
        {
            return valueField;
        }

        public void SetInteractable(bool interactable)
        {
            valueField.interactable = interactable;
        }
    }
}
