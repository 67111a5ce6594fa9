/*
 * Editor side panel for one procedure step. It shows the step's name, index, message text and
 * alignment, its multimedia command, and option rows for its button and branch commands, or a
 * single go-to-step button when the step has no branches. Open loads the message part from the
 * step's Show2DMessageCommand, then Init and UpdateUI rebuild everything else. Edits go back
 * through EditorManager and usually mark the procedure dirty. Branch and next-step targets are
 * picked through the shared StepBrowser, whose OnCloseEvent gets a one-shot handler on each
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
    public class StepInspector : MonoBehaviour
    {
        [SerializeField] private GameObject inspectorToShow;

        [Header("Step Info")]
        [SerializeField] private TMP_InputField stepNameField;
        [SerializeField] private TMP_Text stepIndexText;
        [SerializeField] private TMP_Text maxNameCharText;

        [Header("Step Message")]
        [SerializeField] private TMP_InputField noteInputfield;
        [SerializeField] private GameObject deleteMessageButton;
        [SerializeField] private TMP_Text maxMessageCharText;

        [Header("Alignment")]
        [SerializeField] private GameObject alignmentContainer;
        [SerializeField] private KeyAlign keyAlign;

        [Header("Options")]
        [SerializeField] private OptionsButton optionsButtonPrefab;

        [Space]
        [SerializeField] private Transform multimediasContent;
        [SerializeField] private OptionsButton multimediaSet;

        [Space]
        [SerializeField] private Transform stickersContent;
        [SerializeField] private List<OptionsButton> stickersList;

        [Space]
        [SerializeField] private Transform buttonsContent;
        [SerializeField] private List<OptionsButton> buttonsList;

        [Space]
        [SerializeField] private GameObject branchesContainer;
        [SerializeField] private Transform branchesContent;
        [SerializeField] private List<OptionsButton> branchesList;

        [Space]
        [SerializeField] private GameObject goToStepContainer;
        [SerializeField] private DorleniaButton goToStepButton;

        [Header("Multimedia")]
        [SerializeField] private GameObject addMultimediaBtnGO;
        [SerializeField] private GameObject addMultimediaPreviewGO;
        [Header("Color Picker")]
        [SerializeField] private ColorPickerPopup colorPickerPopup;

        /// <summary>
        /// This is the step being edited; null makes UpdateUI hide the whole inspector.
        /// </summary>
        private DorleniaStep selectedStep;
        /// <summary>
        /// Holds the step's video or image command, as found by UpdateUI, and is what
        /// OnMultimediaDelete removes; it is null when the step has neither.
        /// </summary>
        private BaseCommand selectedCommand;

        public EditButtonInspector editButtonInspector;
        public StepBrowser stepBrowser;

        private void Awake()
        {
            // Every child already under the stickers, buttons and branches content transforms is
            // destroyed, so only rows created by this class appear there.
            ResetAlign();
            keyAlign.onValueChange += AlignmentChange;

            SetAlignment();
            ClearOptionsContents();

        }

        /// <summary>
        /// Open Options 
        /// </summary>
        public void Open(DorleniaStep step = null)
        {
            inspectorToShow.SetActive(true);
            editButtonInspector.Close();

            // region Step Message
            noteInputfield.text = string.Empty;

            //EDIT MESSAGE
            if (step != null)
            {
                // The lookup compares exact types, so subclasses of Show2DMessageCommand are not
                // matched. Without a message command, the alignment controls stay hidden and the
                // note stays empty.
                BaseCommand baseCommand = step.commands.Find(x => x.GetType() == typeof(Show2DMessageCommand));
                if (baseCommand == null)
                {
                    alignmentContainer.SetActive(false);
                }
                else
                {
                    alignmentContainer.SetActive(true);

                    if (baseCommand is Show2DMessageCommand mC)
                    {
                        noteInputfield.text = mC.message;
                        SetAlignment(mC);
                    }
                }
            }

            // Init runs after the message fields are filled. A null step ends with the inspector's
            // own GameObject deactivated.
            Init(step);
        }

        /// <summary>
        /// Close options
        /// </summary>
        public void Close()
        {
            inspectorToShow.SetActive(false);
            editButtonInspector.Close();
        }

        public void ReturnFromButton()
        {
            Open(selectedStep);
        }

        /// <summary>
        /// Initialize Options
        /// </summary>
        /// <param name="selectedStep">Step for edit inspector</param>
        public void Init(DorleniaStep selectedStep = null)
        {
            // The old step's button scene objects must be destroyed before the field is replaced,
            // because ClearButtonUI reads selectedStep; UpdateUI then recreates the buttons for
            // the new step.
            if (selectedStep != null)
            {
                // Destroy all buttons in the scene for this step
                ClearButtonUI();
            }

            this.selectedStep = selectedStep;

            // Only the labels are set here: 30 characters for the name and 350 for the message.
            maxNameCharText.text = TextManager.Translate("MAX_CHAR", 30);
            maxMessageCharText.text = TextManager.Translate("MAX_CHAR", 350);

            UpdateUI();
        }

        public void UpdateUI()
        {
            // With no step, the inspector hides its own GameObject and refreshes nothing.
            if (selectedStep == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            // region Step Info
            stepNameField.SetTextWithoutNotify(selectedStep.name);
            stepIndexText.text = selectedStep.index.ToString();

            // Only the first video or image command is shown, again matched by exact type.
            BaseCommand selStepMultimediaCommand = selectedStep.commands.Find(x => x.GetType() == typeof(Show2DVideoCommand) || x.GetType() == typeof(Show2DImageCommand));

            if (selStepMultimediaCommand is Show2DVideoCommand v2DC)
            {
                selectedCommand = v2DC;
                SetMultimedia(v2DC, OptionsType.VIDEO);
            }
            else if (selStepMultimediaCommand is Show2DImageCommand sC)
            {
                selectedCommand = sC;
                SetMultimedia(sC, OptionsType.IMAGE);
            }
            else
            {
                selectedCommand = null;
                SetMultimedia(null);
            }

            // Update Buttons
            ClearListOptions(buttonsList);

            // Option rows are rebuilt from scratch each time. Every Button2DCommand also gets its
            // scene object recreated, which undoes the ClearButtonUI call in Init.
            foreach (var buttonCommand in selectedStep.commands.OfType<Button2DCommand>())
            {
                OptionsButton optionButton = Instantiate(optionsButtonPrefab, buttonsContent);
                optionButton.Init(buttonCommand, OptionsType.BUTTON);
                buttonsList.Add(optionButton);
                RefreshButtonUI(buttonCommand);
            }

            // Update Branches
            ClearListOptions(branchesList);

            // OfType also accepts BranchCommand subclasses such as CheckActionSetBranchCommand,
            // unlike the exact-type lookups above.
            foreach (var branchCommand in selectedStep.commands.OfType<BranchCommand>())
            {
                OptionsButton optionButton = Instantiate(optionsButtonPrefab, branchesContent);
                optionButton.Init(branchCommand, OptionsType.BRANCH);
                branchesList.Add(optionButton);
            }

            UpdateGoToStep();
        }

        public void RefreshButtonUI(BaseCommand baseCommand)
        {
            selectedStep.animation.objectSystem.CreateSceneObject(baseCommand);
        }

        #region Step Browser
        public void OpenStepBrowser(BranchCommand branchCommand)
        {
            // A button without a branch cannot be routed, so an alert appears and the browser
            // stays closed.
            if (branchCommand == null)
            {
                Dorlenia.UI.PopupManager.mainPopup.Open("NO_BRANCH", Dorlenia.UI.PopupManager.PopupType.alert, false, false);
                Debug.LogError("Error: No Branch for the selected button");
                return;
            }

            // The handler sets OnCloseEvent to null after running, so it fires once per opening;
            // this assignment also removes any other subscriber.
            stepBrowser.OnCloseEvent += () =>
            {
                StepBrowserCloseBranchCallback(branchCommand);
                stepBrowser.OnCloseEvent = null;
            };
            // The current destination is found by uid and passed in as the preselection; it is
            // null when no step matches.
            DorleniaStep destinationStep = SingleAccessPoint<ProcedureManager>.instance.anim.steps.FirstOrDefault(s => s.uid == branchCommand.destinationStep);
            stepBrowser.Open(selectedStep, destinationStep, false);
        }

        public void OpenStepBrowser(DorleniaStep stepToSet)
        {
            stepBrowser.OnCloseEvent += () =>
            {
                // The comparison happens before the overwrite. The dirty flag and the reachability
                // pass run only when the target changes. Example: nextStepUid 5 with step 5 picked
                // means only the button label and the steps list update.
                bool needRecalculation = stepBrowser.stepToGo.stepUID != stepToSet.nextStepUid;

                stepToSet.nextStepUid = stepBrowser.stepToGo.stepUID;
                goToStepButton.Label = stepBrowser.stepToGo.stepName;

                if (needRecalculation)
                {
                    StatusHolder.instance.procedureDirty = true;
                    SingleAccessPoint<ProcedureManager>.instance.anim.RecalculateReachability();
                }

                SingleAccessPoint<EditorManager>.instance.editorManagerUi.UpdateStepsList(stepToSet);
                stepBrowser.OnCloseEvent = null;
            };

            DorleniaStep destinationStep = SingleAccessPoint<ProcedureManager>.instance.anim.steps.FirstOrDefault(s => s.uid == stepToSet.nextStepUid);
            stepBrowser.Open(stepToSet, destinationStep, false);
        }

        public void StepBrowserCloseBranchCallback(BranchCommand branch)
        {
            // Unlike the next-step callback, this one recalculates reachability even when the
            // destination is unchanged; only the dirty flag depends on a change. UpdateUI then
            // rebuilds the rows.
            int destinationStep = stepBrowser.stepToGo.stepUID;

            if (branch.destinationStep != destinationStep)
                StatusHolder.instance.procedureDirty = true;

            branch.destinationStep = destinationStep;
            SingleAccessPoint<ProcedureManager>.instance.anim.RecalculateReachability();
            
            UpdateUI();
        }
        #endregion

        public void CloseColorPicker()
        {
            if (colorPickerPopup != null)
            {
                colorPickerPopup.ClosePanel(false);
            }
        }

        public void OpenButtonEditor(Button2DCommand buttonCommand)
        {
            editButtonInspector.Open(buttonCommand);
        }

        public void OnEndEditName(string value)
        {
            EditorManager.instance.RenameStep(selectedStep, value);
        }

        /// <summary>
        /// Clears both the field and the stored message by running the same path as a finished edit
        /// with an empty string.
        /// </summary>
        public void OnClearNote()
        {
            noteInputfield.text = "";
            OnEditNote("");
        }

        public void OnNoteChange(string value)
        {
            // This runs on text changes. The delete button and alignment controls are visible only
            // while the note has text.
            bool isNotEmpty = !string.IsNullOrEmpty(value);

            deleteMessageButton.SetActive(isNotEmpty);

            // When the controls are about to appear, the widget is loaded from the step's message
            // command, or reset if the step has none.
            if (!alignmentContainer.activeInHierarchy && isNotEmpty)
            {
                Show2DMessageCommand mCommand = selectedStep.commands.Find(x => x.GetType() == typeof(Show2DMessageCommand)) as Show2DMessageCommand;
                SetAlignment(mCommand);
            }

            
            alignmentContainer.SetActive(isNotEmpty);
        }

        public void OnEditNote(string value)
        {
            // Holding Shift at the end of an edit inserts at the caret instead of committing. A
            // single-line field gets a newline; a multi-line field gets an empty string. The field
            // is refocused, the caret moves past the insert, and the message command is not
            // touched.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                int pos = noteInputfield.caretPosition;
                string toWrite = noteInputfield.multiLine ? "" : "\n";
                noteInputfield.text = noteInputfield.text.Insert(pos, toWrite);
                noteInputfield.ActivateInputField();
                noteInputfield.stringPosition = pos + toWrite.Length;
                noteInputfield.caretPosition = pos + toWrite.Length;
                return;
            }

            // The cleaned text is written back to the field one frame later. The message command
            // updated is the one on the engine's current step, not selectedStep.
            string value1 = CheckInput(value);
            base.StartCoroutine(DelayedSet(value1));
            EditorManager.instance.EditMessageCommand(SingleAccessPoint<ProcedureManager>.instance.engine.curStep, value1);
        }

        public void OnSetMultimedia()
        {
            SingleAccessPoint<MultimediaBrowser>.instance.Open();
        }

        public void OnMultimediaDelete()
        {
            SingleAccessPoint<EditorManager>.instance.DeleteCommand(selectedStep, selectedCommand, true);
        }

        public void OnAddButton()
        {
            Button2DCommand newButton;
            CheckActionSetBranchCommand newBranch;

            // EditorManager creates the button and its branch together. Rows for both are appended
            // directly instead of rebuilding through UpdateUI, and the step panel is hidden while
            // the new button's editor is open.
            EditorManager.instance.AddButtonCommand(selectedStep, out newButton, out newBranch);

            #region UI
            OptionsButton optionButton = Instantiate(optionsButtonPrefab, buttonsContent);
            optionButton.Init(newButton, OptionsType.BUTTON);
            buttonsList.Add(optionButton);

            OptionsButton optionBranch = Instantiate(optionsButtonPrefab, branchesContent);
            optionBranch.Init(newBranch, OptionsType.BRANCH);
            branchesList.Add(optionBranch);

            #endregion

            // Open Editor
            inspectorToShow.SetActive(false);
            editButtonInspector.Open(newButton);

            EditorManager.instance.editorManagerUi.RefreshActiveCellView();
        }

        public void OnEditBranch(BaseCommand branchCommand)
        {
            // The cast gives null for anything that is not a BranchCommand, and OpenStepBrowser
            // answers null with the no-branch alert.
            OpenStepBrowser(branchCommand as BranchCommand);
        }

        public void OnSelectStep()
        {
            OpenStepBrowser(selectedStep);
        }

        public void OnCloseSubInspector()
        {
            // Coming back from a sub-inspector rebuilds the whole step panel through Open.
            this.Open(selectedStep);
            editButtonInspector.Close();
        }

        private void ResetAlign()
        {
            keyAlign.ResetAll();
        }

        private void AlignmentChange()
        {
            // The widget's single 2D alignment is split into vertical and horizontal parts and
            // applied to the current step's message; nothing happens when no step is current.
            if (SingleAccessPoint<ProcedureManager>.instance.engine.curStep != null)
                EditorManager.instance.EditMessageAlignCommand(SingleAccessPoint<ProcedureManager>.instance.engine.curStep,
                                                               keyAlign.GetAlign().ToVerticalAlign(),
                                                               keyAlign.GetAlign().ToHorizontalAlign());
        }

        private void SetAlignment(Show2DMessageCommand message = null)
        {
            // A null message resets the widget. Otherwise, the stored vertical and horizontal
            // values are combined into one 2D alignment and set with false as the second argument.
            if (message == null)
            {
                keyAlign.ResetAll();
                return;
            }

            keyAlign.SetAlign(message.verticalPos.ToAlign2D(message.horizontalAlign), false);
        }

        /// <summary>
        /// Deletion follows a fixed order: the button's scene object, its option row, the
        /// CheckActionSetBranchCommand whose actionDoneUids contain the button's uid and that
        /// branch's row, then both commands leave the step, and finally conditions and reachability
        /// are recalculated.
        /// </summary>
        public void DeleteButton(BaseCommand buttonCommand)
        {
            StatusHolder.instance.procedureDirty = true;

            buttonCommand.objectSystem.DestroySceneObject(buttonCommand);

            // Destroy OptionsButton
            OptionsButton buttonOption = buttonsList.FirstOrDefault(b => (object)b.baseCommand == buttonCommand);

            if (buttonOption != null)
            {
                buttonsList.Remove(buttonOption);
                Destroy(buttonOption.gameObject);
            }

            // Search for CheckActionSetBranchCommand in the current Step
            CheckActionSetBranchCommand branch = selectedStep.commands
                .OfType<CheckActionSetBranchCommand>()
                .FirstOrDefault(b => b.actionDoneUids.Any(x => x.uid == buttonCommand.uid));

            if (branch != null)
            {
                OptionsButton branchButton = branchesList.FirstOrDefault(b => (object)b.baseCommand == branch);

                if (branchButton != null)
                {
                    branchesList.Remove(branchButton);
                    Destroy(branchButton.gameObject);
                }

                // If is the main branch (default) set a new one if there is at least one button, otherwise set the destination to end of procedure
                if (branch.IsMainBranch())
                {
                    // The deleted button is still in commands at this point, so it is excluded
                    // explicitly. Example: buttons A and B, and deleting A whose branch is main,
                    // makes B's branch main. Deleting the only button sets NO_NEXT_STEP and
                    // removes conditions.
                    Button2DCommand button = selectedStep.commands.OfType<Button2DCommand>().FirstOrDefault(c => (BaseCommand)c != buttonCommand);

                    if (button == null)
                    {
                        selectedStep.nextStepUid = DorleniaStep.NO_NEXT_STEP;
                        selectedStep.RemoveConditions();
                    }
                    else
                    {
                        CheckActionSetBranchCommand newDefaultBranch = selectedStep.commands
                            .OfType<CheckActionSetBranchCommand>()
                            .FirstOrDefault(b => b.actionDoneUids.Any(x => x.uid == button.uid));

                        if (newDefaultBranch == null)
                        {
                            Debug.LogError("No Branch found");
                        }
                        else
                        {
                            SelectDefaultBranch(newDefaultBranch);
                        }
                    }
                }
            }

            // Remove the Button command and Branch command from the Step
            selectedStep.commands.RemoveAll(c => c == buttonCommand || c == branch);

            // Recalculation comes after removal so neither removed command counts. When no branch
            // matched, branch is null and RemoveAll removes only the button.
            selectedStep.RecalculateConditions();
            selectedStep.animation.RecalculateReachability();
            UpdateGoToStep();
        }

        /// <summary>
        /// Every branch row's default marker is refreshed from that branch's IsMainBranch after the
        /// given branch is set as main.
        /// </summary>
        public void SelectDefaultBranch(BaseCommand branchCommand)
        {
            StatusHolder.instance.procedureDirty = true;
            (branchCommand as BranchCommand).SetAsMainBranch();

            foreach (var branch in branchesList)
            {
                BranchCommand option = branch.baseCommand as BranchCommand;
                branch.SetDefault(option.IsMainBranch());
            }
        }

        private void SetMultimedia(BaseCommand baseCommand, OptionsType type = OptionsType.NONE)
        {
            // A null command shows the add controls, resets the multimedia row and hides its
            // container. Otherwise the row is initialised with the command and its type.
            if (baseCommand == null)
            {
                addMultimediaBtnGO.SetActive(true);
                addMultimediaPreviewGO?.SetActive(true);
                multimediaSet.ResetAll();
                multimediasContent.gameObject.SetActive(false);
            }
            else
            {
                addMultimediaBtnGO?.SetActive(false);
                addMultimediaPreviewGO?.SetActive(false);
                multimediaSet.Init(baseCommand, type);
                multimediasContent.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Keeps only characters that are valid in XML and returns an empty string for null or
        /// empty input. A vertical tab becomes a newline; any other invalid character is dropped
        /// with a warning. IsXmlChar rejects single surrogate halves, so surrogate pairs such as
        /// many emoji are dropped too. Example: a, U+0001, b gives "ab" and a warning showing 0x1.
        /// </summary>
        private string CheckInput(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            System.Text.StringBuilder res = new System.Text.StringBuilder();

            foreach (char item in value)
            {
                if (System.Xml.XmlConvert.IsXmlChar(item))
                {
                    res.Append(item);
                }
                else
                {
                    if (item == '\v') // vertical tab
                    {
                        res.Append("\n");
                    }
                    else
                    {
                        int ascii = System.Convert.ToInt32(item);
                        Debug.LogWarningFormat("Char is not a valid XML value: 0x{0:X}", ascii);
                    }
                }
            }

            return res.ToString();
        }

        /// <summary>
        /// Waits one frame and then sets the text without raising the field's change events; this
        /// is skipped if the field no longer exists.
        /// </summary>
        System.Collections.IEnumerator DelayedSet(string toSet)
        {
            yield return null;

            if (noteInputfield != null)
            {
                noteInputfield.SetTextWithoutNotify(toSet);
            }
        }

        /// <summary>
        /// Destroys each row's GameObject and then empties the list so it matches the UI.
        /// </summary>
        private void ClearListOptions(List<OptionsButton> listToClear)
        {
            foreach (var item in listToClear)
            {
                Destroy(item.gameObject);
            }

            listToClear.Clear();
        }

        private void ClearOptionsContents()
        {
            foreach (Transform item in stickersContent)
            {
                Destroy(item.gameObject);
            }

            foreach (Transform item in buttonsContent)
            {
                Destroy(item.gameObject);
            }

            foreach (Transform item in branchesContent)
            {
                Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// Destroys the scene objects of the current step's buttons. It does nothing when there is
        /// no step or no command list.
        /// </summary>
        private void ClearButtonUI()
        {
            if (selectedStep == null || selectedStep.commands == null)
                return;

            foreach (var buttonCommand in selectedStep.commands.OfType<Button2DCommand>())
            {
                selectedStep.animation.objectSystem.DestroySceneObject(buttonCommand);
            }
        }

        private void UpdateGoToStep()
        {
            // Exactly one of the two containers is visible: the branch list when any branch row
            // exists, otherwise the go-to-step button.
            branchesContainer.SetActive(branchesList.Count != 0);
            goToStepContainer.SetActive(branchesList.Count == 0);

            // The label is END OF PROCEDURE for NO_NEXT_STEP, the destination step's name when it
            // is found, and SELECT_STEP otherwise.
            if (selectedStep.nextStepUid == DorleniaStep.NO_NEXT_STEP)
            {
                goToStepButton.Label = "END OF PROCEDURE";
            }
            else
            {
                DorleniaStep destStep = selectedStep.animation.GetStepByUid(selectedStep.nextStepUid);
                if (destStep != null)
                    goToStepButton.Label = destStep.name;
                else
                    goToStepButton.Label = "SELECT_STEP";
            }

            SingleAccessPoint<EditorManager>.instance.editorManagerUi.RefreshActiveCellView();
        }

        public void ApplyColor(Color color)
        {
            editButtonInspector.ApplyColor(color);
        }

        public void OpenColorPicker(Color startingColor, ColorType colorType)
        {
            // The color type is set on the button inspector before the picker opens, so it is
            // already in place when ApplyColor forwards a color.
            editButtonInspector.SetCurrentColorType(colorType);
            if (colorPickerPopup != null)
            {
                colorPickerPopup.OpenPanel(startingColor);
            }
        }
    }
}
