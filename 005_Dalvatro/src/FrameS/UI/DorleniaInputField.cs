/*
 * Wraps a TMP_InputField, forwarding its value-changed, end-edit and select events to public
 * UnityEvents. It offers helpers for interactivity, raycast focus, alignment and silent text
 * updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace FrameS.UI
{
    public class DorleniaInputField : MonoBehaviour
    {
        [SerializeField] TMP_InputField inputField;
        [SerializeField] TMP_Text text;
        public UnityEvent<string> OnValueChanged;
        public UnityEvent<string> OnEndEdit;
        public UnityEvent<string> OnSelect;
        public string Text { get => inputField.text; set => inputField.text = value; }
        public TMP_InputField.ContentType ContentType { get { return inputField.contentType; } set { inputField.contentType = value; } }

        void Awake()
        {
            // Forwarded from Awake, so all three events reach listeners only after the object has
            // woken.
            inputField.onValueChanged.AddListener(x => { OnValueChanged.Invoke(x); });
            inputField.onEndEdit.AddListener(x => { OnEndEdit.Invoke(x); });
            inputField.onSelect.AddListener(x => { OnSelect.Invoke(x); });
        }

        void OnDestroy()
        {
            // Clears every listener on the inner field, not only the three added in Awake.
            inputField.onValueChanged.RemoveAllListeners();
            inputField.onEndEdit.RemoveAllListeners();
            inputField.onSelect.RemoveAllListeners();
        }

        public void SetInteractable(bool interactable)
        {
            inputField.interactable = interactable;
        }

        public void SetFocusable(bool value)
        {
            // Covers inactive children; false lets clicks pass through.
            foreach (var comp in GetComponentsInChildren<Graphic>(true))
            {
                comp.raycastTarget = value;
            }
        }

        /// <summary>
        /// The placeholder must be a TextMeshProUGUI, or the cast throws.
        /// </summary>
        public void SetTextAlign(TextAlignmentOptions align)
        {
            ((TextMeshProUGUI)inputField.placeholder).alignment = align;
            inputField.textComponent.alignment = align;
        }

        public void SetTextWithoutNotify(string text)
        {
            // Changes the text without raising OnValueChanged.
            inputField.SetTextWithoutNotify(text);
        }

    }
}
