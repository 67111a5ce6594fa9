/*
 * One input row of the datasheet form, bound to a form entry. It reports each text change,
 * together with its own GameObject, to the popup's callback.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using Dorlenia;
using static Dalvatro.ProcedureInfo;

namespace Dalvatro
{
    public class DatasheetFormItem : MonoBehaviour
    {
        [SerializeField]
        TMP_Text label;
        [SerializeField]
        public TMP_InputField inputField;
        DatasheetFormEntry entry;
        UnityAction<string, GameObject> inputCallback;
        public DatasheetFormEntry Entry { get { return entry; } }
        public string Value { get { return inputField.text; } }

        /// <summary>
        /// The callback receives the new text and this row's GameObject, which the popup uses as
        /// the key for tracking which rows are filled.
        /// </summary>
        public void Init(DatasheetFormEntry entry, UnityAction<string, GameObject> inputCallback)
        {
            this.entry = entry;
            this.inputCallback = inputCallback;
            if (inputField != null)
            {
                inputField.onValueChanged.AddListener(OnValueChange);
                if (inputField.placeholder.TryGetComponent(out TMP_Text inputPlaceholder))
                {
                    // The placeholder's current text is treated as a translation key and replaced
                    // with its translation.
                    inputPlaceholder.text = TextManager.Translate(inputPlaceholder.text);
                }
            }
            RefreshData();
        }

        private void RefreshData()
        {
            label.text = entry.label;
            // Clears the field without firing onValueChanged, so the callback is not called during
            // setup.
            inputField.SetTextWithoutNotify(string.Empty);
        }

        private void OnValueChange(string input)
        {
            inputCallback?.Invoke(input, gameObject);
        }

    }
}
