/*
 * Backs a popup's second text field: it gets and sets the value, fills the translated placeholder,
 * and cleans up text when editing ends. When Shift is held at end of edit, the text is kept and
 * the caret is placed after the insert point. Otherwise the text is rebuilt from XML-valid
 * characters only and written back without raising change events.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;
using System.Xml;
using System;

namespace Dalvatro
{
    public class SecondInputFieldPopup : MonoBehaviour
    {
        public TMP_InputField secondInputField;
        public AbstractButton abstractButton;
        public TMP_Text secondText;

        public string GetSecondInputFieldValue()
        {
            return secondInputField.text;
        }
        public void SetSecondInputFieldValue(string value)
        {
            secondInputField.text = value;
        }

        public void PopulatePlaceholder(string placeholderMessage)
        {
            secondInputField.placeholder.GetComponent<TextMeshProUGUI>().text = TextManager.Translate(placeholderMessage);
        }

        public void OnEndEditMultiline(string value)
        {
            // Shift marks a line-break request rather than the end of editing, so the field is
            // reactivated and the caret is kept after the insertion point.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) //add a new line at the caret position because the add is the new-line-return button for multi line input fields
            {
                int stringPos = secondInputField.caretPosition;
                // A newline is inserted only for a single-line field; in a multiline field the
                // inserted text is empty and only the caret is restored.
                string insertText = secondInputField.multiLine ? "" : "\n";

                secondInputField.text = secondInputField.text.Insert(stringPos, insertText);
                secondInputField.ActivateInputField();
                secondInputField.stringPosition = stringPos + insertText.Length;
                secondInputField.caretPosition = stringPos + insertText.Length;
            }
            else
            {
                var validValue = CheckInput(value);
                // Written back without notify, so the cleanup does not fire the field's change
                // handlers again.
                secondInputField.SetTextWithoutNotify(validValue);
            }
        }

        /// <summary>
        /// Keeps every XML-valid character and turns a vertical tab into a newline; any other
        /// character is dropped with a warning. For example, "a", vertical tab, "b" becomes "a\nb",
        /// and "a", U+0001, "b" becomes "ab" and logs 0x1.
        /// </summary>
        private string CheckInput(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }
            StringBuilder sb = new StringBuilder();
            foreach (var ch in value)
            {
                if (XmlConvert.IsXmlChar(ch))
                {
                    sb.Append(ch);
                }
                else if (ch == '\x0B')
                {
                    sb.Append("\n");
                }
                else
                {
                    int charCode = Convert.ToInt32(ch);
                    Debug.LogWarning(String.Format("Char is not a valid XML value: 0x{0:X}", charCode));
                }
            }
            return sb.ToString();
        }
    }
}
