/*
 * Connects a procedure player panel to an AnimationEngine. SetEngine stores the engine, lets the
 * subclass set up its controls, and subscribes the abstract handlers to the engine's events;
 * FreeEngine removes them and clears the reference. The public click handlers turn button presses
 * into engine calls such as play, pause, seek to a step, or go to start or end. Several of them
 * first check the steps ahead for one that needs a checklist, and open it through the attached
 * ChecklistPlayer instead of moving past it. The checklist player and its canSkipChecklist and
 * trainingMode flags are set apart from the engine, and each change reruns
 * UpdateButtonsVisibility.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

using static UnityEngine.UI.DefaultControls;


namespace Dalvatro
{
    /// <summary>
    /// Subclasses implement the abstract hooks that show engine state in their widgets; this class
    /// touches no widget directly.
    /// </summary>
    public abstract class ProcedureUIBase : MonoBehaviour
    {
        protected AnimationEngine engine;
        protected ChecklistPlayer checklistPlayer;


        protected abstract void UpdateButtonsVisibility();
        protected abstract void InitUI();
        protected abstract void CloseUI();
        protected abstract void OnReady();
        protected abstract void OnPlayEvent();
        protected abstract void OnPauseEvent();
        protected abstract void GenericButtonStatusUpdate();
        protected abstract void OnStepChangeEvent(int stepUid);
        protected abstract void OnStopEvent();
        protected abstract void OnInteractionBegin();
        protected abstract void OnInteractionEnd();
        protected abstract void OnCompletedEvent();
        protected abstract void OnSeekDoneEvent();
        protected abstract void SetCameraLockedUI(bool locked);
        protected abstract void SetLoopStatusUI(bool loop);
        protected abstract void SetNonStopStatusUI(bool nonStopActive);
        protected abstract void SetInteractionStatusUI(bool interact);
        public abstract void ChangeStepOnInputText(string step);


        /// <summary>
        /// InitUI runs before the subscriptions, so it reads the engine's state without handlers
        /// firing; onResume reuses OnPlayEvent. Call FreeEngine before passing another engine,
        /// because only FreeEngine removes these handlers from the previous one.
        /// </summary>
        public void SetEngine(AnimationEngine engine)
        {
            this.engine = engine;
            InitUI();
            engine.onPlay += OnPlayEvent;
            engine.onStop += OnStopEvent;
            engine.onPause += OnPauseEvent;
            engine.onResume += OnPlayEvent;
            engine.onStepChange += OnStepChangeEvent;
            engine.onCompleted += OnCompletedEvent;
            engine.onSeekDone += OnSeekDoneEvent;
            engine.onInteractionBegin += OnInteractionBegin;
            engine.onInteractionEnd += OnInteractionEnd;
            engine.onCameraLockChanged += SetCameraLockedUI;
            engine.onLoopStatusChanged += SetLoopStatusUI;
            engine.onNonStopStatusChanged += SetNonStopStatusUI;
            engine.onInteractModeChanged += SetInteractionStatusUI;
            engine.onReady += OnReady;
        }

        /// <summary>
        /// The checklist player is dropped first, which refreshes visibility. Then, if an engine is
        /// attached, the UI is closed and every handler added in SetEngine is removed before the
        /// reference is cleared. A second call with no engine only returns.
        /// </summary>
        public void FreeEngine()
        {
            FreeChecklistPlayer();

            if (engine == null)
            {
                return;
            }
            CloseUI();
            engine.onPlay -= OnPlayEvent;
            engine.onStop -= OnStopEvent;
            engine.onPause -= OnPauseEvent;
            engine.onResume -= OnPlayEvent;
            engine.onStepChange -= OnStepChangeEvent;
            engine.onCompleted -= OnCompletedEvent;
            engine.onSeekDone -= OnSeekDoneEvent;
            engine.onInteractionBegin -= OnInteractionBegin;
            engine.onInteractionEnd -= OnInteractionEnd;
            engine.onCameraLockChanged -= SetCameraLockedUI;
            engine.onLoopStatusChanged -= SetLoopStatusUI;
            engine.onNonStopStatusChanged -= SetNonStopStatusUI;
            engine.onInteractModeChanged -= SetInteractionStatusUI;
            engine.onReady -= OnReady;
            engine = null;
        }

        /// <summary>
        /// Scaled to a percentage for the progress bar, so a stepProgress of 0.4 gives 40. It
        /// returns 0 once FreeEngine has cleared the engine.
        /// </summary>
        protected float GetStepProgress()
        {
            if(engine == null)
            {
                return 0;
            }
            return engine.stepProgress * 100;
        }

        protected bool canSkipChecklist { get; private set; }
        protected bool trainingMode { get; private set; }
        /// <summary>
        /// canSkipChecklist lets play, forward, go-to-end and GotoStep move past checklist steps.
        /// trainingMode is read by the subclass's visibility rules.
        /// </summary>
        public void SetChecklistPlayer(ChecklistPlayer checklistPlayer, bool canSkipChecklist, bool trainingMode = false)
        {
            this.checklistPlayer = checklistPlayer;
            this.canSkipChecklist = canSkipChecklist;
            this.trainingMode = trainingMode;
            UpdateButtonsVisibility();
        }
        public void FreeChecklistPlayer()
        {
            if (checklistPlayer == null)
            {
                return;
            }
            checklistPlayer = null;
            UpdateButtonsVisibility();
        }
        /// <summary>
        /// Opens the checklist page that applies at the current position: the current step's own
        /// page if it has one, otherwise the latest page before it on the path. If no step is
        /// current, or no page is found, it opens page -1. Nothing happens until the engine is
        /// ready and a checklist player is set, and non-stop playback is paused first.
        /// </summary>
        public void OpenChecklist()
        {
            if (engine == null || engine.isReady == false)
            {
                return;
            }
            
            if(checklistPlayer == null)
            {
                return;
            }

            if (engine.nonStop && engine.isPlaying)
            {
                engine.Pause();
            }

            if (engine.curStep == null)
            {
                checklistPlayer.OpenPage(-1);
                return;
            }
            if (engine.curStep.hasChecklist)
            {
                // If the current step has checklist
                checklistPlayer.OpenPage(engine.curStep.checklistUid);
            }
            else
            { 
                // If the current step doesn't have checklist
                // Let's find the previous checklist
                int pageUid = -1;
                // Visits the current path from BASESTEP_UID and stops at the current step, so
                // pageUid keeps the last checklist seen before it. With steps A (page 3), B, C
                // (page 7) and then current step D, the result is 7.
                foreach (var step in engine.anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
                {
                    if (step.uid == engine.currentStepUid)
                        break;
                    if (step.hasChecklist)
                    {
                        pageUid = step.checklistUid;
                    }
                }
                checklistPlayer.OpenPage(pageUid);
            }
        }

        public void CloseChecklist()
        {

        }

        /// <summary>
        /// Three cases, in order: a paused engine resumes; at the start of any step other than step
        /// zero, that step plays; otherwise playback moves to the next step. In the last case, a
        /// step that needs a checklist opens the checklist instead and playback does not start.
        /// </summary>
        public void PlayButtonClick()
        {
            if(engine != null)
            {
                if(engine.isPaused)
                {
                    engine.Resume();
                }
                else if(engine.atStepZero == false && engine.atStepBegin)
                {
                    engine.PlayStep(engine.currentStepUid, engine.loop);
                }
                else
                {
                    // If we are entering a step of type checklist we will force to play its checklist
                    if (checklistPlayer != null && engine.autoOpenChecklist && canSkipChecklist == false && checklistPlayer.StepNeedsChecklist(engine.curStep))
                    {
                        OpenChecklist();
                        return;
                    }
                    engine.PlayNextStep(engine.loop);
                }
            }
        }
        /// <summary>
        /// Starts non-stop playback from time 0, then seeks back to the curTime captured
        /// beforehand, so playback continues from the current position.
        /// </summary>
        public void PlayNonStopButtonClick()
        {
            if (engine != null)
            {
                int fromTime = engine.curTime;
                engine.Play(0, engine.loop);
                engine.Seek(fromTime, AnimationEngine.AnimStatus.Uninitialized, true);
            }
        }
        public void PauseButtonClick()
        {
            if (engine != null)
            {
                engine.Pause();
            }
        }
        public void ReplayButtonClick()
        {
            if (engine != null)
            {
                engine.PlayStep(engine.currentStepUid, engine.loop);
            }
        }

        /// <summary>
        /// When the current step needs a checklist, canSkipChecklist decides what happens. If it is
        /// true, OpenChecklistIfNeeded is called with false and the seek goes ahead; if it is
        /// false, the checklist opens and the step does not advance.
        /// </summary>
        public void FastForwardStepButtonClick()
        {
            if (engine != null)
            {
                // If we are entering a step of type checklist we will force to play its checklist
                if (checklistPlayer != null &&
                    engine.autoOpenChecklist && 
                    engine.curStep != null &&
                    checklistPlayer.StepNeedsChecklist(engine.curStep)
                    )
                {
                    if(canSkipChecklist)
                    {
                        engine.OpenChecklistIfNeeded(engine.curStep, false); // Skip current checklist
                    }
                    else
                    {
                        OpenChecklist();
                        return;
                    }
                }
                engine.SeekNextStepStart(true);
                GenericButtonStatusUpdate();
            }
        }
        /// <summary>
        /// When enableCommandsAtStepStart is false and the engine is playing or paused, backward
        /// first returns to the start of the current step. Otherwise it goes to the start of the
        /// previous step.
        /// </summary>
        public void BackwardStepButtonClick()
        {
            if (engine != null)
            {
                if(engine.anim.objectSystem.enableCommandsAtStepStart == false && (engine.isPlaying || engine.isPaused))
                {
                    engine.SeekStepStart(engine.currentStepUid, true);
                }
                else
                {
                    engine.SeekPrevStepStart(true);
                }
                GenericButtonStatusUpdate();
            }
        }
        /// <summary>
        /// Seeks with Idle status to FIRST_STEP_START_MS when step zero is skipped, and to
        /// BASE_STEP_TIME_MS otherwise.
        /// </summary>
        public void GotoStartButtonClick()
        {
            if (engine != null)
            {
                engine.Seek(engine.anim.objectSystem.skipStepZero ? DorleniaAnimation.FIRST_STEP_START_MS : DorleniaAnimation.BASE_STEP_TIME_MS, AnimationEngine.AnimStatus.Idle, true);
            }
        }
        public void GotoEndButtonClick()
        {
            if (engine != null)
            {
                // If we are gointo the end but skipping checklists we won't open the "Checklist" page
                // If we are not skipping checklist we will check all the checklist steps in our path looking for unchecked questions
                if (engine.autoOpenChecklist && canSkipChecklist == false && checklistPlayer != null)
                {
                    // Scans the path from the current step, or from the base step when none is
                    // current, and stops at the first step that needs a checklist.
                    foreach(var step in engine.anim.CurrentPathVisit(engine.curStep != null ? engine.curStep.uid : DorleniaAnimation.BASESTEP_UID))
                    {
                        if (checklistPlayer.StepNeedsChecklist(step))
                        {
                            // In older anim versions steps with commands are transparent
                            // Normally if we go to a step end we will not get commands until we go
                            // to the next step or time elapses. New models go to a step start.
                            if (engine.anim.objectSystem.enableCommandsAtStepStart)
                            {
                                engine.SeekStepStart(step.uid, true);
                            }
                            else
                            {
                                if (step.uid != engine.currentStepUid) engine.SeekStepEnd(step.uid, true);
                            }
                            OpenChecklist();
                            return;
                        }
                    }
                }

                // Without commands at step start, the end is reached with SeekBeforeEnd(0). With
                // them, the seek goes to the start of the last step, and a warning is logged if no
                // last step exists.
                if (engine.anim.objectSystem.enableCommandsAtStepStart == false)
                {
                    engine.SeekBeforeEnd(0, true);
                    return;
                }
                DorleniaStep lastStep = engine.GetLastStep();
                if (lastStep != null)
                {
                    engine.SeekStepStart(lastStep.uid, true);
                }
                else
                {
                    Debug.LogWarning("last step not found");
                }
            }
        }
        /// <summary>
        /// Clamps the requested flow number to the range from minStep to maxStepNumber: with step
        /// zero skipped and a maximum of 12, a request of 15 becomes 12 and a request of 0 becomes
        /// 1. The return value is true only when no clamping was needed, and that holds even when a
        /// checklist step stopped the seek earlier.
        /// </summary>
        public bool GotoStep(int stepFlowNum)
        {
            if (engine != null)
            {
                int minStep = engine.anim.objectSystem.skipStepZero ? 1 : 0;
                int nextStep = Mathf.Clamp(stepFlowNum, minStep, engine.maxStepNumber);
                
                // Checklist gating applies only when moving forward, or when no step is current.
                if (engine.autoOpenChecklist && canSkipChecklist == false && checklistPlayer != null && (engine.curStep == null || nextStep > engine.curStep.flowStepNumber))
                {
                    foreach (var step in engine.anim.CurrentPathVisit(engine.curStep != null ? engine.curStep.uid : DorleniaAnimation.BASESTEP_UID))
                    {
                        // Stops the scan at the requested step, so only the steps before it are
                        // checked for a checklist.
                        if (step.flowStepNumber == stepFlowNum)
                        {
                            break;
                        }
                        if(checklistPlayer.StepNeedsChecklist(step))
                        {
                            if(step.uid != engine.currentStepUid) engine.SeekStepStartByFlowNumber(step.flowStepNumber, true);
                            OpenChecklist();
                            return nextStep == stepFlowNum;
                        }
                    }
                }
                // Flow number 0 seeks by time to BASE_STEP_TIME_MS with Idle status, rather than
                // by flow number.
                if (nextStep == 0)
                {
                    engine.Seek(DorleniaAnimation.BASE_STEP_TIME_MS, AnimationEngine.AnimStatus.Idle, true);
                }
                else
                {
                    engine.SeekStepStartByFlowNumber(nextStep, true);
                }
                return nextStep == stepFlowNum;
            }
            return false;
        }
        [System.Obsolete()]
        public void GotoTime(int time)
        {
            if (engine != null)
            {
                engine.Seek(time, AnimationEngine.AnimStatus.Idle, true);
            }
        }
        /// <summary>
        /// Toggles the engine's lock; the checkbox itself changes only through SetCameraLockedUI
        /// when the engine raises onCameraLockChanged.
        /// </summary>
        public void LockCameraButtonClick()
        {
            if(engine != null)
            {
                engine.SetCameraLock(!engine.isCameraLocked);
            }
        }
        /// <summary>
        /// Passes on the checkbox's new value instead of toggling the flag. The loop, non-stop and
        /// interact handlers below work the same way.
        /// </summary>
        public void LoopButtonClick(bool loop)
        {
            if (engine != null)
            {
                engine.SetLoopStatus(loop);
            }
        }
        public void NonStopButtonClick(bool nonStopActive)
        {
            if (engine != null)
            {
                engine.SetNonStopStatus(nonStopActive);
            }
        }
        public void InteractButtonClick(bool interactMode)
        {
            if (engine != null)
            {
                engine.SetInteractMode(interactMode);
            }
        }

        /// <summary>
        /// When the object system allows an interruption, InterruptProcedure is bound to the
        /// popup's yes action before the confirmation opens; otherwise an alert is shown. The
        /// null-conditionals route a missing engine, animation or object system to the alert.
        /// </summary>
        public void OnInterruptProcedure()
        {
            if(engine?.anim?.objectSystem != null && engine.anim.objectSystem.CanInterruptProcedure())
            {
                PopupManager.mainPopup.yesAction += engine.anim.objectSystem.InterruptProcedure;
                PopupManager.mainPopup.Open("INTERRUPTION_MESSAGE", PopupManager.PopupType.choice, false, false);

            }
            else
            {
                PopupManager.mainPopup.Open("CANT_INTERRUPT", PopupManager.PopupType.alert, false, false);
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to lock or unlock their controls.
        /// </summary>
        public virtual void SetInteractable(bool interactable)
        {

        }
    }
}
