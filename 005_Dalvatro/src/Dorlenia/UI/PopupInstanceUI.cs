/*
 * Concrete popup built on legacy UnityEngine.UI Text and InputField, implementing the same hooks
 * as the TextMeshPro variant. Because Text.alignment takes a TextAnchor directly, the inspector
 * anchors are applied without conversion.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    public class PopupInstanceUI : PopupInstance {
        [Header("TEXT")]
        public Text text;

        public InputField inputField;

        public Text caption;
        public Text yesText;
        public Text noText;
        public Text okText;
        public Text cancelText;

        protected override void SetText(string message) {
            text.text = message;
        }

        protected override void SetTextAlignment(TextAnchor align) {
            // Applied only when overrideTextAlign is set; otherwise the Text keeps its alignment
            // from the scene.
            if(overrideTextAlign)
                text.alignment = align;
        }

        /// <summary>
        /// Populates the input placeholder and returns itself (to allow concatenation of method calls)
        /// </summary>
        public override PopupInstance populatePlaceholder(string placeholder) {
            // Needs a Text component on the input field's placeholder graphic.
            inputField.placeholder.GetComponent<Text>().text = placeholder;
            return this;
        }

        /// <summary>
        /// Gets the current value of the input field
        /// </summary>
        public override string getInputFieldValue() {
            return inputField.text;
        }

        /// <summary>
        /// Sets the value of the input field
        /// </summary>
        public override void SetInputFieldValue(string value) {
            if(inputField!=null) {
                inputField.text = value;
            }
        }

        protected override void SetInputFieldVisible(bool visible) {
            if(inputField != null) {
                inputField.gameObject.SetActive(visible);
                // Focus goes to the field only when it becomes visible.
                if(visible) UI_Utils.SetFocus(inputField);
            }
        }

        /// <summary>
        /// Adds an event handler to the "inputValueChangedAction" event
        /// </summary>
        public override void SetInputValueChangedAction(UnityEngine.Events.UnityAction<string> action) {
            inputField.onValueChanged.AddListener(action);
        }

        /// <summary>
        /// Removes an event handler from the "inputValueChangedAction" event
        /// </summary>
        public override void RemoveInputValueChangedAction(UnityEngine.Events.UnityAction<string> action) {
            inputField.onValueChanged.RemoveListener(action);
        }

        protected override void SetCaptionText(string message) {
            if(caption != null) {
                // An empty or whitespace caption hides the caption object instead of showing blank
                // text.
                if(string.IsNullOrWhiteSpace(message)) {
                    caption.gameObject.SetActive(false);
                } else {
                    caption.text = message;
                    caption.gameObject.SetActive(true);
                }
            }
        }

        protected override void SetButtonTextImplementation(PopupManager.PopupEventType buttonType, string text) {
			// The delete event sets cancelText. The opened and closed events match no case and
			// change nothing.
			switch(buttonType) {
				case PopupManager.PopupEventType.yes:
					if(yesText != null) {
						yesText.text = text;
                    }
					break;
                case PopupManager.PopupEventType.no:
					if(noText != null) {
						noText.text = text;
                    }
					break;
                case PopupManager.PopupEventType.ok:
					if(okText != null) {
						okText.text = text;
					}
					break;
                case PopupManager.PopupEventType.delete:
                    if(cancelText != null) {
                        cancelText.text = text;
                    }
                    break;
            }
        }
    }
}
