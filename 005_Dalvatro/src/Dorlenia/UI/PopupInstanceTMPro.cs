/*
 * Concrete popup for TextMeshPro widgets. It fills the abstract hooks of PopupInstance with a
 * TMP_Text body, a TMP_InputField, and an optional caption and button labels. Alignment requests
 * arrive as a legacy TextAnchor and are split into TextMeshPro's separate horizontal and vertical
 * options, and any label whose field is unassigned is skipped.
 */
using TMPro;
using UnityEngine;

namespace Dorlenia.UI {
    public class PopupInstanceTMPro : PopupInstance {
        [Header("TEXT")]
        public TMP_Text text;

        public TMP_InputField inputField;

        public TMP_Text caption;
        public TMP_Text yesText;
        public TMP_Text noText;
        public TMP_Text okText;
        public TMP_Text cancelText;

        protected override void SetText(string message) {
            text.text = message;
        }

        protected override void SetTextAlignment(TextAnchor align) {
            // When overriding is off, the alignment already set on the TMP_Text in the scene is
            // kept.
            if(!overrideTextAlign) return;

            // The nine TextAnchor values are split into two axes: this switch takes the horizontal
            // option from the anchor's column, and the next takes the vertical option from its
            // row. For example, UpperRight gives Right and Top, and MiddleCenter gives Center and
            // Middle.
            switch(align) {
                case TextAnchor.UpperLeft:
                case TextAnchor.MiddleLeft:
                case TextAnchor.LowerLeft:
                    text.horizontalAlignment = HorizontalAlignmentOptions.Left;
                    break;
                case TextAnchor.UpperCenter:
                case TextAnchor.MiddleCenter:
                case TextAnchor.LowerCenter:
                    text.horizontalAlignment = HorizontalAlignmentOptions.Center;
                    break;
                case TextAnchor.UpperRight:
                case TextAnchor.MiddleRight:
                case TextAnchor.LowerRight:
                    text.horizontalAlignment = HorizontalAlignmentOptions.Right;
                    break;
            }

            switch(align) {
                case TextAnchor.LowerLeft:
                case TextAnchor.LowerCenter:
                case TextAnchor.LowerRight:
                    text.verticalAlignment = VerticalAlignmentOptions.Bottom;
                    break;
                case TextAnchor.MiddleLeft:
                case TextAnchor.MiddleCenter:
                case TextAnchor.MiddleRight:
                    text.verticalAlignment = VerticalAlignmentOptions.Middle;
                    break;
                case TextAnchor.UpperLeft:
                case TextAnchor.UpperCenter:
                case TextAnchor.UpperRight:
                    text.verticalAlignment = VerticalAlignmentOptions.Top;
                    break;
            }
        }

        /// <summary>
        /// Populates the input placeholder and returns itself (to allow concatenation of method calls)
        /// </summary>
        public override PopupInstance populatePlaceholder(string placeholder) {
            // Expects the input field's placeholder object to carry a TextMeshProUGUI.
            // PopupInstance.Open calls this with the translated message when
            // inputFieldUsesMessageAsPlaceholder is set.
            inputField.placeholder.GetComponent<TextMeshProUGUI>().text = placeholder;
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
                // Focus moves to the field only when it is being shown.
                if(visible) UI_Utils.SetFocus(inputField);
            }
        }

        /// <summary>
        /// Adds an event handler to the "inputValueChangedAction" event
        /// </summary>
        public override void SetInputValueChangedAction(UnityEngine.Events.UnityAction<string> action) {
            // Open uses this for the non-empty check. RemoveInputValueChangedAction must receive a
            // matching delegate to detach it.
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
                // An empty or whitespace message hides the caption object instead of showing blank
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
            // The delete event labels cancelText. The opened and closed events match no case and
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
