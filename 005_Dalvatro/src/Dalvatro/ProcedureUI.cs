/*
 * Mirrors an AnimationEngine's state in a procedure player's control panel. InitUI puts the
 * controls in a before-start layout and seeds the option checkboxes from the engine's flags. After
 * that, the engine's events (play, pause, stop, step change, seek, completion, option changes)
 * each adjust the shown controls. Most of them go through GenericButtonStatusUpdate, which works
 * out which navigation buttons are clickable from the engine's current time, step and mode flags.
 * The play and pause buttons share one slot: each handler that touches them activates one and
 * hides the other.
 */
using System;
using UnityEngine;
using TMPro;
using Dorlenia;
using Dorlenia.UI;
using UnityEngine.UI;
using FrameS;

namespace Dalvatro
{
    /// <summary>
    /// Every serialized reference below may be left unassigned in a scene layout, because each use
    /// of it is null-checked.
    /// </summary>
    public class ProcedureUI : ProcedureUIBase
    {
        /// <summary>
        /// Enables or disables the whole playback group at once. It stays false from InitUI until
        /// OnReady, is set false again by CloseUI, and SetInteractable lets callers toggle it.
        /// </summary>
        public CanvasGroup playButtonsGroup;
        [Header("Play")]
        public AbstractButton playStepButton;
        public AbstractButton pauseButton;
        public AbstractButton replayStepButton;
        [Space]
        public AbstractButton playNonStopButton;
        [Space]
        public AbstractButton fastForwardStepButton;
        public AbstractButton backwardStepButton;
        [Space]
        public AbstractButton gotoStartButton;
        public AbstractButton gotoEndButton;
        [Header("Options")]
        public AbstractDorleniaCheckbox nonStopButton;
        public AbstractDorleniaCheckbox cameraButton;
        public AbstractDorleniaCheckbox loopButton;
        public AbstractDorleniaCheckbox interactionButton;
        [Header("Progress")]
        public TMP_Text stepProgressText;
        /// <summary>
        /// Editable field that shows the engine's flow step number. Typed values come back through
        /// ChangeStepOnInputText, which rewrites the field with the step the engine actually
        /// reached.
        /// </summary>
        public TMP_InputField currentStepInputText;
        /// <summary>
        /// Hidden whenever the loaded animation reports HasConditions. Otherwise it shows the
        /// translated step-of prefix followed by the total, which is 0 in InitUI and maxStepNumber
        /// after a step change.
        /// </summary>
        public TMP_Text stepTotalCount;
        [UnityEngine.Space]
        public ProgressBar stepProgressBar;
        public TextMeshProUGUI stepName;
        [Header("Operation buttons")]
        public GameObject interruptProcedure;
        public GameObject feedbackButton;
        public GameObject openChecklistButton;
        
        /// <summary>
        /// Key whose translation is put in front of the step total; with maxStepNumber 12 the label
        /// reads that translated text followed by 12.
        /// </summary>
        public string translationKeyStepOf = "STEP_OF";

        /// <summary>
        /// Called from SetEngine before any engine event is subscribed. It lays out the start
        /// state: group locked, play shown and pause hidden, replay, backward and go-to-start
        /// disabled, forward and go-to-end enabled, and the step field at 0.
        /// </summary>
        protected override void InitUI()
        {
            if (playButtonsGroup != null)
            {
                // Unlocked only when the engine raises onReady, which calls OnReady.
                playButtonsGroup.interactable = false;
            }
            if (playStepButton != null)
            {
                playStepButton.gameObject.SetActive(true);
                playStepButton.SetInteractable(true);
            }
            if (pauseButton != null)
            {
                pauseButton.gameObject.SetActive(false);
                pauseButton.SetInteractable(true);
            }
            if (replayStepButton != null)
            {
                // Starts disabled; the replay rule enables it once stepProgress is above zero or
                // an interaction is running.
                replayStepButton.SetInteractable(false);
            }
            if (playNonStopButton != null)
            {
                playNonStopButton.gameObject.SetActive(true);
                playNonStopButton.SetInteractable(true);
            }
            if (fastForwardStepButton != null) 
            {
                fastForwardStepButton.SetInteractable(true);
            }
            if (backwardStepButton != null)
            {
                backwardStepButton.SetInteractable(false);
            }
            if (gotoStartButton != null)
            {
                gotoStartButton.SetInteractable(false);
            }
            if (gotoEndButton != null)
            {
                gotoEndButton.SetInteractable(true);
            }
            if (stepProgressText != null)
            {
                stepProgressText.text = TextManager.Translate("STEP_OP");
            }
            if (currentStepInputText != null)
            {
                currentStepInputText.text = "0";
            }
            if (stepTotalCount != null)
            {
                if(engine.anim != null && engine.anim.HasConditions())
                {
                    stepTotalCount.gameObject.SetActive(false);
                }
                else
                {
                    stepTotalCount.gameObject.SetActive(true);
                    stepTotalCount.text = TextManager.Translate(translationKeyStepOf) + "0";
                }
            }
            if (stepProgressBar != null)
            {
                stepProgressBar.showText = true;
                // Passes GetStepProgress as a delegate rather than a value. It returns
                // stepProgress times 100 (0.25 gives 25), and 0 when no engine is set.
                stepProgressBar.setAutoPercentage(GetStepProgress);
            }
            // Seeds the checkboxes from the engine's current flags. The same methods also handle
            // the engine's later change events, which SetEngine wires up after this call.
            SetCameraLockedUI(engine.isCameraLocked);
            SetLoopStatusUI(engine.loop);
            SetNonStopStatusUI(engine.nonStop);
            SetInteractionStatusUI(engine.interactMode);
            UpdateButtonsVisibility();
        }
        
        /// <summary>
        /// Called from FreeEngine before the handlers are removed; it locks the group and resets
        /// the progress bar.
        /// </summary>
        protected override void CloseUI()
        {
            if (playButtonsGroup != null)
            {
                playButtonsGroup.interactable = false;
            }
            if (stepProgressBar != null)
            {
                stepProgressBar.Reinit();
            }
        }

        /// <summary>
        /// Decides whether the checklist, interrupt and feedback buttons are shown. It runs again
        /// on ready and whenever a checklist player is set or freed, because trainingMode and
        /// checklistEnabled affect the result.
        /// </summary>
        protected override void UpdateButtonsVisibility()
        {
            if (openChecklistButton != null)
            {
                openChecklistButton.SetActive(engine.checklistEnabled);
            }

            if (interruptProcedure != null)
            {
                // The interrupt button is hidden when no animation is loaded and for 2D
                // procedures, before any configuration or role check.
                if (engine.anim == null)
                {
                    interruptProcedure.SetActive(false);
                }
                else if (engine.anim.procedureType == ProcedureType.PROC_2D)
                {
                    interruptProcedure.SetActive(false);
                }
                else
                {
                    // For the fenlezaCustomApp configuration, interrupting is allowed without a
                    // checklist or in training mode. Otherwise, with a checklist on, only
                    // supervisors see the button.
                    if(Configuration.instance.fenlezaCustomApp == true && ( engine.checklistEnabled == false || trainingMode == true))
                    {
                        interruptProcedure.SetActive(true);
                    }
                    else if (engine.checklistEnabled)
                    {
                        // Reached with checklists enabled when the custom-app branch was not
                        // taken; visibility then follows the logged user's supervisorRole.
                        interruptProcedure.SetActive(UserManager.instance.loggedUser.supervisorRole);
                    }
                    else
                    {
                        interruptProcedure.SetActive(false);
                    }
                }
                
            }

            if (feedbackButton != null)
            {
                if (engine.anim == null)
                {
                    feedbackButton.SetActive(false);
                }
                else
                {
                    // Feedback is shown only for non-2D procedures whose info exists and has a
                    // database id other than ID_NOT_INITIALIZED.
                    ProcedureInfo procInfo = engine.anim.objectSystem.GetProcedureInfo();
                    if (engine.anim.procedureType == ProcedureType.PROC_2D)
                    {
                        feedbackButton.SetActive(false);
                    }
                    else if (procInfo == null || procInfo.databaseId == ProcedureInfo.ID_NOT_INITIALIZED)
                    {
                        feedbackButton.SetActive(false);
                    }
                    else
                    {
                        feedbackButton.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides the base no-op so that a single flag locks or unlocks the whole playback
        /// group.
        /// </summary>
        public override void SetInteractable(bool interactable)
        {
            if (playButtonsGroup != null)
            {
                playButtonsGroup.interactable = interactable;
            }
        }


        /// <summary>
        /// Runs on the engine's onReady: it unlocks the playback group and recomputes button
        /// visibility, since the animation is now available to the checks.
        /// </summary>
        protected override void OnReady()
        {
            if (playButtonsGroup != null)
            {
                playButtonsGroup.interactable = true;
            }
            UpdateButtonsVisibility();
        }
        /// <summary>
        /// Also subscribed to onResume, so resuming from pause swaps in the pause button the same
        /// way as starting to play.
        /// </summary>
        protected override void OnPlayEvent()
        {
            if (playStepButton != null)
            {
                playStepButton.gameObject.SetActive(false);
            }
            if (pauseButton != null)
            {
                pauseButton.gameObject.SetActive(true);
            }
            if(replayStepButton != null)
            {
                // Replay is allowed only when neither non-stop nor loop mode is on.
                replayStepButton.SetInteractable(!engine.nonStop && !engine.loop);
            }
            // Arrows are shown while playing, and hidden on stop, on completion and whenever the
            // status update finds the engine not playing.
            if (ArrowManager.instanceIsValid)
            {
                ArrowManager.instance.ShowAllArrows();
            }
        }

        /// <summary>
        /// Brings back the play button and re-enables both play controls. SetInteractionStatusUI
        /// also calls this when interact mode is switched off while an interaction is still
        /// running.
        /// </summary>
        protected override void OnPauseEvent()
        {
            if (playStepButton != null)
            {
                playStepButton.SetInteractable(true);
                playStepButton.gameObject.SetActive(true);
            }
            if (pauseButton != null)
            {
                pauseButton.gameObject.SetActive(false);
            }
            if (playNonStopButton != null)
            {
                playNonStopButton.SetInteractable(true);
            }
        }

        /// <summary>
        /// Returns early until the engine is ready, because the checks below dereference anim and
        /// curStep. It is called after step changes, seeks, completion, interact-mode changes, and
        /// after the base class's forward and backward clicks.
        /// </summary>
        protected override void GenericButtonStatusUpdate()
        {
            if(engine == null || engine.isReady == false)
            {
                return;
            }

            if (replayStepButton != null)
            {
                // For example, with stepProgress 0 and no running interaction, replay is disabled
                // even when nonStop and loop are both off.
                replayStepButton.SetInteractable(!engine.nonStop && !engine.loop && (engine.stepProgress > 0 || engine.isInteracting));
            }
            if (gotoStartButton != null)
            {
                // When step zero is skipped, the start position is FIRST_STEP_START_MS rather than
                // 0, so go-to-start is enabled only once curTime is past it.
                if(engine.anim.objectSystem.skipStepZero)
                {
                    gotoStartButton.SetInteractable(engine.curTime > DorleniaAnimation.FIRST_STEP_START_MS);
                }
                else
                {
                    gotoStartButton.SetInteractable(engine.curTime > 0);
                }
            }
            if (gotoEndButton != null)
            {
                gotoEndButton.SetInteractable(!engine.atProcedureEnd);
            }
            // Flow numbers 0 and 1 both count as the first step, so backward is disabled on
            // either.
            bool isFirstStep = engine.currentFlowStepNumber <= 1;
            if (playStepButton != null)
            {
                playStepButton.SetInteractable(!engine.atProcedureEnd );
            }
            if (playNonStopButton != null)
            {
                playNonStopButton.SetInteractable(!engine.atProcedureEnd );
            }
            if (fastForwardStepButton != null)
            {
                // Forward is disabled at the last step, and also when interact mode is on and the
                // current step has conditions.
                fastForwardStepButton.SetInteractable(!engine.atLastStep && (!engine.interactMode || !engine.curStep.hasConditions));
            }
            if (backwardStepButton != null)
            {
                backwardStepButton.SetInteractable(!isFirstStep);
            }
            if (cameraButton != null)
            {
                // The camera toggle is clickable only when the current step defines a camera.
                cameraButton.SetInteractable(engine.curStep.camera != null);
            }

            if (ArrowManager.instanceIsValid)
            {
                if (engine.isPlaying)
                {
                    ArrowManager.instance.ShowAllArrows();
                }
                else
                {
                    ArrowManager.instance.HideAllArrows();
                }
            }
        }
        /// <summary>
        /// After each step change this refreshes the buttons and then the step labels. The number
        /// comes from currentFlowStepNumber and the name from curStep.name.
        /// </summary>
        protected override void OnStepChangeEvent(int stepUid)
        {
            if(engine == null)
            {
                return;
            }
            GenericButtonStatusUpdate();
            if(stepProgressText != null)
            {
                stepProgressText.text = TextManager.Translate("STEP_OP");
            }
            if(currentStepInputText != null)
            {
                currentStepInputText.text = engine.currentFlowStepNumber.ToString();
            }
            if (stepName != null)
            {
                stepName.text = engine.curStep.name;
            }
            if (stepTotalCount != null)
            {
                // Same rule as in InitUI, but now with the real total; with maxStepNumber 8 the
                // label reads the translated prefix followed by 8.
                if(engine.anim != null && engine.anim.HasConditions() )
                {
                    stepTotalCount.gameObject.SetActive(false);
                }
                else
                {
                    stepTotalCount.gameObject.SetActive(true);
                    stepTotalCount.text = TextManager.Translate(translationKeyStepOf)+ engine.maxStepNumber.ToString();
                }
                
            }
        }
        /// <summary>
        /// Puts back the play button and hides the arrows; the enabled state of the buttons is left
        /// as it was.
        /// </summary>
        protected override void OnStopEvent()
        {
            if (playStepButton != null)
            {
                playStepButton.gameObject.SetActive(true);
            }
            if (pauseButton != null)
            {
                pauseButton.gameObject.SetActive(false);
            }
            if (ArrowManager.instanceIsValid)
            {
                ArrowManager.instance.HideAllArrows();
            }
        }
        /// <summary>
        /// Pause stays disabled for the whole interaction. OnInteractionEnd re-enables it, and so
        /// does turning interact mode off.
        /// </summary>
        protected override void OnInteractionBegin()
        {
            if(pauseButton != null)
            {
                pauseButton.SetInteractable(false);
            }
        }
        protected override void OnInteractionEnd()
        {
            if (pauseButton != null)
            {
                pauseButton.SetInteractable(true);
            }
        }
        protected override void OnCompletedEvent()
        {
            GenericButtonStatusUpdate();
            if (playStepButton != null)
            {
                playStepButton.gameObject.SetActive(true);
            }
            if (pauseButton != null)
            {
                pauseButton.gameObject.SetActive(false);
            }
            if(ArrowManager.instanceIsValid)
            {
                ArrowManager.instance.HideAllArrows();
            }
        }
        protected override void OnSeekDoneEvent()
        {
            GenericButtonStatusUpdate();
        }

        /// <summary>
        /// The checkbox shows the inverse of the lock, so it is on while the camera is free.
        /// </summary>
        protected override void SetCameraLockedUI(bool locked)
        {
            if (cameraButton != null)
            {
                cameraButton.IsOn = !locked;
            }
        }

        /// <summary>
        /// Updates the loop checkbox, then applies the replay rule using the new loopActive value
        /// together with the engine's current nonStop flag.
        /// </summary>
        protected override void SetLoopStatusUI(bool loopActive)
        {
            if (loopButton != null)
            {
                loopButton.IsOn = loopActive;
            }
            if(replayStepButton != null)
            {
                replayStepButton.SetInteractable(!engine.nonStop && !loopActive && (engine.stepProgress > 0 || engine.isInteracting));
            }
        }

        /// <summary>
        /// Mirror of SetLoopStatusUI: the new nonStopActive value is combined with the engine's
        /// loop flag to decide replay.
        /// </summary>
        protected override void SetNonStopStatusUI(bool nonStopActive)
        {
            if (nonStopButton != null)
            {
                nonStopButton.IsOn = nonStopActive;
            }
            if (replayStepButton != null)
            {
                replayStepButton.SetInteractable(!nonStopActive && !engine.loop && (engine.stepProgress > 0 || engine.isInteracting));
            }
        }

        /// <summary>
        /// Runs the full button refresh first, so forward reflects the new interact mode. When the
        /// mode is turned off while the engine is still interacting, pause is re-enabled and the
        /// play controls are restored through OnPauseEvent.
        /// </summary>
        protected override void SetInteractionStatusUI(bool interactActive)
        {
            GenericButtonStatusUpdate();
            if (interactionButton != null)
            {
                interactionButton.IsOn = interactActive;
            }

            if(interactActive == false && pauseButton != null)
            {
                pauseButton.SetInteractable(true);
            }

            if(engine != null && interactActive == false)
            {
                if(engine.isInteracting)
                {
                    OnPauseEvent();
                }
            }
        }

        /// <summary>
        /// Text that is not a number is replaced by the current step, and an unchanged number does
        /// nothing. Otherwise GotoStep clamps and seeks, and the field then shows where the engine
        /// ended up. Typing 99 with maxStepNumber 12 aims for 12, but the result can be an earlier
        /// step if a checklist step intervenes.
        /// </summary>
        public override void ChangeStepOnInputText(string step)
        {
            if(engine == null)
            {
                return;
            }
            int curStepFlow = engine.currentFlowStepNumber;
            int textStep;
            if (int.TryParse(step, out textStep) == false)
            {
                if (currentStepInputText != null)
                {
                    currentStepInputText.text = curStepFlow.ToString();
                }
                return;
            }
            if(textStep == curStepFlow)
            {
                return;
            }
            GotoStep(textStep);
            if (currentStepInputText != null)
            {
                currentStepInputText.text = engine.currentFlowStepNumber.ToString();
            }
        }
    }
}
