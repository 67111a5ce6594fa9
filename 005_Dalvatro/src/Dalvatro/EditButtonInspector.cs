/*
 * Edits one Button2DCommand in an inspector panel. Open stores the command and fills the fields
 * from it. Most edit handlers mark the procedure dirty, write the parsed and clamped value into
 * the command, echo it back into the field and ask the step inspector to redraw the button.
 * Numeric input that fails to parse restores the field from the command instead. Colors go through
 * a shared picker: SetCurrentColorType records which color is being edited, and ApplyColor writes
 * a hex string into the matching command field. The go-to target is the destination of the branch
 * command, in the same step, that lists this button's uid.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using Dorlenia.UI;
using System.Linq;

namespace Dalvatro
{
    public class EditButtonInspector : MonoBehaviour
    {
        [SerializeField] private StepInspector stepInspector;
        [SerializeField] private KeyValueField nameField;

        [Header("Appearance")]
        [SerializeField] private KeyValueField widthField;
        [SerializeField] private KeyValueField heightField;
        [SerializeField] private KeyColor buttonColor;

        [Header("Text")]
        [SerializeField] private KeyValueField textField;
        [SerializeField] private KeyValueField textSizeField;
        [SerializeField] private KeyColor textColor;
        [SerializeField] private KeyAlign textAlign;

        [Header("Border")]
        [SerializeField] private DorleniaCheckbox borderToggle;
        [SerializeField] private KeyColor borderColor;

        [Header("Image")]
        [SerializeField] private OptionsButton imageOptionsButton;
        [SerializeField] private KeyAlign imageAlign;
        [SerializeField] private KeyColor imageColor;

        [Header("Position")]
        [SerializeField] private KeyValueField xPosField;
        [SerializeField] private KeyValueField yPosField;

        [Header("Go To")]
        [SerializeField] private DorleniaButton goToButtonText;

        public delegate void Pos2DEvent(Button2DCommand command);
        /// <summary>
        /// Raised from Open with the command, before the panel is activated and filled.
        /// </summary>
        public Pos2DEvent onOpenInspector;
        /// <summary>
        /// Raised from Close after the name field is reset but before buttonCommand is cleared.
        /// </summary>
        public VoidEvent onCloseInspector;
        /// <summary>
        /// Selects which of the three command colors ApplyColor writes; it must be set through
        /// SetCurrentColorType before the picker applies a color.
        /// </summary>
        private ColorType currentColorType;

        /// <summary>
        /// Width and height are clamped to MIN_VALUE..100, so 0 or negative input becomes 1 and 250
        /// becomes 100.
        /// </summary>
        private const float MIN_VALUE = 1f;
        /// <summary>
        /// Font sizes are clamped to this range in OnTextSize: 4 becomes 8 and 100 becomes 72.
        /// </summary>
        private const float MIN_FONT = 8f;
        private const float MAX_FONT = 72f;
        /// <summary>
        /// Shows size and position with one decimal, so 33.333 appears as 33.3, while the command
        /// keeps the unrounded float.
        /// </summary>
        private const string PERCENT_FORMAT = "F1";
        
        /// <summary>
        /// The command being edited. It is null between Close and the next Open, so the handlers
        /// rely on Open having run.
        /// </summary>
        Button2DCommand buttonCommand;

        public void Open(Button2DCommand buttonCommand)
        {
            this.buttonCommand = buttonCommand;
            if (onOpenInspector != null) { onOpenInspector(buttonCommand); }
            gameObject.SetActive(true);
            RefreshUI();
        }

        public void Close()
        {
            gameObject.SetActive(false);
            // Only the name field is reset; every other field is overwritten by RefreshUI on the
            // next Open.
            ResetAll();
            if (onCloseInspector != null) { onCloseInspector(); }
            buttonCommand = null;
            // The step inspector's color picker is closed as well, so no picker stays open once
            // buttonCommand is cleared.
            stepInspector.CloseColorPicker();
        }

        public void ResetAll()
        {
            nameField.SetValue(string.Empty);
        }

        public void RefreshUI()
        {
            nameField.SetValue(buttonCommand.name);

            widthField.SetValue(buttonCommand.size.x.ToString(PERCENT_FORMAT));
            heightField.SetValue(buttonCommand.size.y.ToString(PERCENT_FORMAT));

            // Called before the text is set so the text color and size rows are shown only when
            // the command has text.
            OnTextValueChange(buttonCommand.text);
            textField.SetValue(buttonCommand.text);
            textSizeField.SetValue(buttonCommand.textSize.ToString());

            borderToggle.IsOn = buttonCommand.border;
            borderColor.gameObject.SetActive(buttonCommand.border);

            xPosField.SetValue(buttonCommand.position.x.ToString(PERCENT_FORMAT));
            yPosField.SetValue(buttonCommand.position.y.ToString(PERCENT_FORMAT));

            // Takes the first CheckActionSetBranchCommand in the button's step whose
            // actionDoneUids contains this button's uid.
            CheckActionSetBranchCommand branch = buttonCommand.step.commands
                .OfType<CheckActionSetBranchCommand>()
                .FirstOrDefault(b => b.actionDoneUids.Any(x => x.uid == buttonCommand.uid));
            // A button with no branch is treated like one whose branch has NO_NEXT_STEP.
            int destinationStep = branch == null ? DorleniaStep.NO_NEXT_STEP : branch.destinationStep;
            DorleniaStep destination = destinationStep == DorleniaStep.NO_NEXT_STEP ? null : SingleAccessPoint<ProcedureManager>.instance.anim.steps.FirstOrDefault(s => s.uid == destinationStep);
            // The label shows the end-step label for NO_NEXT_STEP, the step's name when the uid
            // matches a step in the animation, and the raw number (for example "12") when no step
            // has that uid.
            goToButtonText.Label = (destinationStep == DorleniaStep.NO_NEXT_STEP) ? StepBrowser.ENDSTEP_LABEL : (destination != null ? destination.name : destinationStep.ToString());

            // Each KeyColor is first told which color type it stands for, then shown the command's
            // current Unity color.
            buttonColor.SetType(ColorType.BACKGROUND);
            buttonColor.SetColor(buttonCommand.backgroundUnityColor);
            textColor.SetType(ColorType.TEXT);
            textColor.SetColor(buttonCommand.textUnityColor);
            borderColor.SetType(ColorType.BORDER);
            borderColor.SetColor(buttonCommand.borderUnityColor);
        }

        public void SetCurrentColorType(ColorType colorType)
        {
            currentColorType = colorType;
        }

        public void RefreshButtonUI()
        {
            stepInspector.RefreshButtonUI(buttonCommand);
        }

        /// <summary>
        /// For example, with currentColorType BACKGROUND the background swatch updates and
        /// backgroundColor receives color.ToHexString(true). A color type other than the three
        /// handled here changes no field but still reinitialises and redraws.
        /// </summary>
        public void ApplyColor(Color color)
        {
            switch (currentColorType)
            {
                case ColorType.TEXT:
                    textColor.SetColor(color);
                    buttonCommand.textColor = color.ToHexString(true);
                    break;
                case ColorType.BACKGROUND:
                    buttonColor.SetColor(color);
                    buttonCommand.backgroundColor = color.ToHexString(true);
                    break;
                case ColorType.BORDER:
                    borderColor.SetColor(color);
                    buttonCommand.borderColor = color.ToHexString(true);
                    break;
            }

            // Init is rerun with the command's own step after the string field changes and before
            // the step inspector redraws the button.
            buttonCommand.Init(buttonCommand.step);
            RefreshButtonUI();
        }

        public void OnBack()
        {
            Close();
            stepInspector.ReturnFromButton();
        }

        public void OnButtonNameEdit(string newName)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            buttonCommand.name = newName;
            nameField.SetValue(newName, false);
            RefreshButtonUI();
        }

        /// <summary>
        /// Marks the procedure dirty and redraws the button even when the input is rejected.
        /// </summary>
        public void OnWidthEdit(string width)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            // For example, "250" is stored as 100 and shown as "100.0", while "abc" leaves the
            // size unchanged and puts the old width text back.
            if (float.TryParse(width, out float w))
            {
                w = Mathf.Clamp(w, MIN_VALUE, 100f);
                buttonCommand.size = new Vector2(w, buttonCommand.size.y);
                widthField.SetValue(w.ToString(PERCENT_FORMAT));
            }
            else
            {
                widthField.SetValue(buttonCommand.size.x.ToString(PERCENT_FORMAT));
            }
            RefreshButtonUI();
        }
        public void OnHeightEdit(string height)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            // Follows the same rules as OnWidthEdit, applied to the y component of the size.
            if (float.TryParse(height, out float h))
            {
                h = Mathf.Clamp(h, MIN_VALUE, 100f);
                buttonCommand.size = new Vector2(buttonCommand.size.x, h);
                heightField.SetValue(h.ToString(PERCENT_FORMAT));
            }
            else
            {
                heightField.SetValue(buttonCommand.size.y.ToString(PERCENT_FORMAT));
            }
            RefreshButtonUI();
        }

        /// <summary>
        /// Hides the text color and size rows while the text is null or empty.
        /// </summary>
        public void OnTextValueChange(string text)
        {
            textColor.gameObject.SetActive(!string.IsNullOrEmpty(text));
            textSizeField.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }

        public void OnTextEdit(string text)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            // Holding Shift on submit inserts a line break at the caret and refocuses the field
            // instead of committing the text. For a multi-line field the inserted string is empty,
            // so only focus and caret are restored, and the command text stays unchanged on this
            // path.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                var tmpInputField = textField.GetInputField();
                var caretPosition = tmpInputField.caretPosition;
                var textToAdd = tmpInputField.multiLine ? "" : "\n";
                tmpInputField.text = tmpInputField.text.Insert(caretPosition, textToAdd);
                tmpInputField.ActivateInputField();
                // Both the string and caret positions move past the inserted text; for example,
                // caret 5 with "\n" ends at 6.
                tmpInputField.stringPosition = caretPosition + textToAdd.Length;
                tmpInputField.caretPosition = caretPosition + textToAdd.Length;
            }
            else
            {
                buttonCommand.text = text;
                textField.SetValue(text);
                RefreshButtonUI();
            }
        }
        public void OnTextSize(string size)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            if (float.TryParse(size, out float ts))
            {
                // For example, "100" is stored as 72 and "4" as 8; unparsable text restores the
                // current size.
                ts = Mathf.Clamp(ts, MIN_FONT, MAX_FONT);
                buttonCommand.textSize = ts;
                textSizeField.SetValue(ts.ToString());
            }
            else
            {
                textSizeField.SetValue(buttonCommand.textSize.ToString());
            }
            RefreshButtonUI();
        }

        /// <summary>
        /// Image edits and deletions only mark the procedure dirty here; the command itself is not
        /// changed.
        /// </summary>
        public void OnImageEdit()
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
        }
        public void OnImageDelete()
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
        }

        public void OnXPosEdit(string xPos)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            if (float.TryParse(xPos, out float localX))
            {
                // Positions clamp to 0..100, so unlike size they can be 0: "-5" is stored as 0 and
                // shown as "0.0".
                localX = Mathf.Clamp(localX, 0f, 100f);
                buttonCommand.position = new Vector2(localX, buttonCommand.position.y);
                xPosField.SetValue(localX.ToString(PERCENT_FORMAT));
            }
            else
            {
                xPosField.SetValue(buttonCommand.position.x.ToString(PERCENT_FORMAT));
            }
            RefreshButtonUI();
        }
        public void OnYPosEdit(string yPos)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            if (float.TryParse(yPos, out float localY))
            {
                localY = Mathf.Clamp(localY, 0f, 100f);
                buttonCommand.position = new Vector2(buttonCommand.position.x, localY);
                yPosField.SetValue(localY.ToString(PERCENT_FORMAT));
            }
            else
            {
                yPosField.SetValue(buttonCommand.position.y.ToString(PERCENT_FORMAT));
            }
            RefreshButtonUI();
        }

        public void OnSelectStep()
        {
            OpenStepBrowser(buttonCommand);
        }

        public void OnDeleteButton()
        {
            // Deletion goes through the editor manager's step inspector; OnBack then closes this
            // panel and returns to the step view.
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.DeleteButton(buttonCommand);
            OnBack();
        }

        public void OnToggleBorder()
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            // The new state is derived from the command rather than the checkbox, and the checkbox
            // and the border color row are set to match it.
            bool border = !buttonCommand.border;
            buttonCommand.border = border;
            borderToggle.IsOn = border;
            borderColor.gameObject.SetActive(border);
            RefreshButtonUI();
        }

        private void OpenStepBrowser(BaseCommand buttonCommand)
        {
            CheckActionSetBranchCommand branch = buttonCommand
                        .step
                        .commands
                        .OfType<CheckActionSetBranchCommand>()
                        .FirstOrDefault(b => b.actionDoneUids
                                            .Any(x => x.uid == buttonCommand.uid));
            // With no branch for this button there is nothing to retarget, so an alert is shown
            // and the step browser is not opened.
            if (branch == null)
            {
                PopupManager.mainPopup.Open("NO_BRANCH", PopupManager.PopupType.alert, false);
                Debug.LogError("Error: No Branch for the selected button");
                return;
            }
            // The close handler is attached before the browser opens. It commits the chosen step
            // to the branch, relabels the go-to button, and then sets OnCloseEvent to null, which
            // clears every handler on it.
            stepInspector.stepBrowser.OnCloseEvent += () =>
            {
                LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
                stepInspector.StepBrowserCloseBranchCallback(branch);
                goToButtonText.Label = stepInspector.stepBrowser.stepToGo.stepName;
                stepInspector.stepBrowser.OnCloseEvent = null;
            };
            // The browser is opened with the branch's current destination, which is null when no
            // step has that uid.
            DorleniaStep currentDestination = SingleAccessPoint<ProcedureManager>.instance.anim.steps.FirstOrDefault(s => s.uid == branch.destinationStep);
            stepInspector.stepBrowser.Open(buttonCommand.step, currentDestination);
        }
    }
}
