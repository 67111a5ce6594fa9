/*
 * A Unity component that plays a step-based procedure. A staged Init groups each step's commands
 * into timelines, one per object and command type, and each frame Update moves a millisecond clock
 * and asks every timeline which commands apply at that time. When an applied command needs user
 * interaction, the interaction's progress drives the clock, and the earlier status comes back once
 * all interactions end. Branch commands rebuild the enabled step flow and the timelines in a
 * serial coroutine, and Update does nothing while it runs. Play, the seek methods, status restore
 * and checklist gating all go through GoToTime, which also raises the step and completion events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendGameObjects;
using Dorlenia.UI;

namespace Dalvatro
{
	/// <summary>
	/// Drives playback of a DorleniaAnimation by moving an integer millisecond clock (curTime plus a
	/// sub-millisecond fraction) and applying, for every object timeline, the commands that match
	/// that time. Interactions, checklists and branch rebuilds can each hold the clock still.
	/// </summary>
	public class AnimationEngine : MonoBehaviour
	{
		#region properties
		/// <summary>
		/// Set by Init and cleared by Clean. Most members dereference it without a check, so they
		/// need Init to have run first.
		/// </summary>
		public DorleniaAnimation anim { get; private set; }
		/// <summary>
		/// Written into saved status. Init creates a fresh GUID. SetCurrentAnimationStatus replaces
		/// it with the restored guid, or with a new GUID when that guid is empty.
		/// </summary>
		[field: SerializeField, DisableInInspector] public string sessionGuid { get; private set; }
		[field: SerializeField, DisableInInspector] public string language { get; private set; }

		/// <summary>
		/// Whole milliseconds of the playback clock, compared directly against command and step
		/// absolute times.
		/// </summary>
		[field: SerializeField, DisableInInspector] public int curTime { get; private set; }
		/// <summary>
		/// Remainder below one millisecond, so frame deltas shorter than 1 ms still add up. At
		/// playSpeed 1, a 16.7 ms frame from 0 gives curTime 16 and curFracTime 0.7.
		/// </summary>
		private float curFracTime = 0;
		/// <summary>
		/// Start of the playback window. Update jumps back here when looping, and it stops or loops
		/// when the clock reaches endPlayTime. Under nonStop the window is the whole procedure,
		/// from 0 to anim.duration.
		/// </summary>
		[field: SerializeField, DisableInInspector] public int startPlayTime { get; private set; }
		[field: SerializeField, DisableInInspector] public int endPlayTime { get; private set; }
		public DorleniaStep curStep { get; private set; }
		[field: SerializeField, DisableInInspector] public AnimStatus status { get; private set; }

		/// <summary>
		/// Only Uninitialized counts as not ready, so Idle, Paused, Editing and both playing states
		/// all accept Play and Seek.
		/// </summary>
		public bool isReady => status != AnimStatus.Uninitialized;

		public bool isInteracting => (status == AnimStatus.PlayingInteractive);
		public bool isPlaying => (status == AnimStatus.Playing || status == AnimStatus.PlayingInteractive);

		public bool isPaused => (status == AnimStatus.Paused);

		/// <summary>
		/// Update advances the clock only in Playing and PlayingInteractive, and for 2D procedures
		/// in Idle. Paused, Editing and Uninitialized leave the clock still. Editing is set by
		/// ImmediateApplyStepStart.
		/// </summary>
		public enum AnimStatus
		{
			Uninitialized = 0, Idle = 1, Playing = 2, PlayingInteractive = 3, Paused = 4, Editing = 5
		}

		public delegate void BoolEvent(bool locked);
		public delegate void IntEvent(int stepUid);
		public delegate void StringEvent(string msg);

		public event VoidEvent onReady;
		public event VoidEvent onClose;
		public event StringEvent onError;
		public event VoidEvent onPlay;
		public event VoidEvent onStop;
		public event VoidEvent onPause;
		public event VoidEvent onResume;
		public event VoidEvent onCompleted;
		public event VoidEvent onLooping;
		public event VoidEvent onSeekDone;
		public event VoidEvent onSetStatusDone;

		public event IntEvent onStepDone;
		public event IntEvent onStepChange;

		public event VoidEvent onProcedureCompleted;

		public event BoolEvent onCameraLockChanged;
		public event BoolEvent onLoopStatusChanged;
		public event BoolEvent onNonStopStatusChanged;
		public event BoolEvent onInteractModeChanged;

		public event VoidEvent onInteractionBegin;
		public event VoidEvent onInteractionEnd;
		#endregion

		#region getters
		/// <summary>
		/// Share of the whole procedure reached, clamped to 0..1, with curFracTime ignored. It is 0
		/// without an animation or with zero duration. curTime 2500 of duration 10000 gives 0.25.
		/// </summary>
		public float progress
		{
			get
			{
				if (anim != null && anim.duration != 0)
					return Mathf.Clamp01((float)curTime / anim.duration);
				else
					return 0;
			}
		}

		/// <summary>
		/// Unlike progress, it includes the fraction. A step starting at 1000 and lasting 2000,
		/// with curTime 1500 and fraction 0.5, gives (1500.5 - 1000) / 2000 = 0.25025.
		/// </summary>
		public float stepProgress
		{
			get
			{
				if (curStep == null || curStep.duration == 0)
					return 0;
				else
					return Mathf.Clamp01((curTime + curFracTime - curStep.absoluteStartTime) / curStep.duration);
			}
		}

		public int currentStepUid => curStep?.uid ?? 0;
		/// <summary>
		/// Step count minus one. SerializableAnimationStatus.IsCompatibleWith compares it to reject
		/// a status saved from a procedure with a different number of steps.
		/// </summary>
		public int maxStepNumber => anim.steps.Count - 1;

		public int currentFlowStepNumber => curStep?.flowStepNumber ?? 0;

		/// <summary>
		/// Uses the step's own nextStepUid, so a step whose way forward is given only by branch
		/// commands counts as last only when nextStepUid is NO_NEXT_STEP.
		/// </summary>
		public bool atLastStep => (anim.duration > 0) && (curStep != null) && (curStep.nextStepUid == DorleniaStep.NO_NEXT_STEP);
		public bool atStepZero => (curTime <= DorleniaAnimation.BASE_STEP_TIME_MS);
		/// <summary>
		/// True when there is no current step, so with commands applied at step start a null step
		/// counts as begun.
		/// </summary>
		public bool atStepBegin => (curStep == null) || (curTime == curStep.absoluteStartTime);
		/// <summary>
		/// A zero-length step never counts as ended. onStepDone and completion therefore never fire
		/// at its end when commands apply at step end.
		/// </summary>
		public bool atStepEnd => (curStep != null) && (curStep.duration > 0) && (curTime == curStep.absoluteEndTime);
		/// <summary>
		/// With commands applied at step start, being on the last step is enough. Otherwise the
		/// clock must also sit exactly on that step's end.
		/// </summary>
		public bool atProcedureEnd => anim.objectSystem.enableCommandsAtStepStart ? atLastStep : (atLastStep && atStepEnd);
		#endregion

		/// <summary>
		/// Changed through SetLoopStatus, SetNonStopStatus and SetInteractMode, which raise their
		/// events. Play also writes loop directly, and no event fires then.
		/// </summary>
		[DisableInInspector] public bool loop { get; private set; } = false;
		[DisableInInspector] public bool nonStop { get; private set; } = false;
		[DisableInInspector] public bool interactMode { get; private set; } = false;

		/// <summary>
		/// Returns a JSON array of the statuses of the interactive commands now waiting, with null
		/// statuses dropped. JsonUtility cannot write a bare list, so the list is wrapped in
		/// OptionalStatusList and the text is cut from the first '[' to the last ']':
		/// {"list":[...]} becomes [...]. Returns null when not interacting or when no commands are
		/// waiting.
		/// </summary>
		public string GetCurrentInteractionsStatus()
		{
			if (isInteracting)
			{
				if (interactiveCommands.Any())
				{
					string json = JsonUtility.ToJson(new OptionalStatusList { list = interactiveCommands.OfType<InteractiveCommand>().Select(c => c.GetStatus()).Where(s => s != null).ToList() });
					int start = json.IndexOf('[');
					return json.Substring(start, json.LastIndexOf(']') - start + 1);
				}
			}
			return null;
		}
		public void SetCurrentInteractionsStatus(string json)
		{
			// Reverse of GetCurrentInteractionsStatus. The array is rewrapped as {"list":...}
			// before parsing. Null or empty input does nothing, and a uid that does not resolve to
			// an InteractiveCommand is skipped without a log.
			List<InteractiveCommand.OptionalStatus> list = string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<OptionalStatusList>("{\"list\":" + json + "}").list;
			if (list != null)
			{
				foreach (var s in list)
				{
					var command = anim.GetCommandByUid(s.uid) as InteractiveCommand;
					command?.SetStatus(s);
				}
			}
		}
		/// <summary>
		/// Top-level wrapper that JsonUtility needs in order to read or write the status list.
		/// </summary>
		[Serializable]
		private class OptionalStatusList
		{
			public List<InteractiveCommand.OptionalStatus> list;
		}
		/// <summary>
		/// Collects from every enabled step that has optionals, not only from the commands now
		/// interacting, so a saved status covers the whole current flow.
		/// </summary>
		List<InteractiveCommand.OptionalStatus> GetOptionalStatuses()
		{
			List<InteractiveCommand.OptionalStatus> list = new List<InteractiveCommand.OptionalStatus>();
			foreach (var step in anim.steps)
			{
				if (step.enabled && step.hasOptionals)
				{
					var optionals = step.commands.OfType<InteractiveCommand>().Select(c => c.GetStatus()).Where(c => c != null);
					list.AddRange(optionals);
				}
			}
			return list;
		}
		/// <summary>
		/// Restores each saved status by command uid. Unlike SetCurrentInteractionsStatus, it logs
		/// each status and warns about uids it cannot find. Null input does nothing.
		/// </summary>
		void SetOptionalStatuses(List<InteractiveCommand.OptionalStatus> statusList)
		{
			if (statusList == null)
				return;
			foreach (InteractiveCommand.OptionalStatus status in statusList)
			{
				var command = anim.GetCommandByUid(status.uid) as InteractiveCommand;
				if (command != null)
				{
					Debug.Log($"SetStatus {status.uid}, {status.status}");
					command.SetStatus(status);
				}
				else
				{
					Debug.LogWarning($"command not found uid {status.uid}");
				}
			}
		}

		/// <summary>
		/// Plain snapshot of engine, object-system and flow state that JsonUtility can serialize.
		/// GetCurrentAnimationStatus fills it, and SetCurrentAnimationStatus applies it.
		/// </summary>
		[Serializable]
		public class SerializableAnimationStatus
		{
			public string guid;
			public string checklistVersion;
			public string language;

			public int curTime;
			public AnimationEngine.AnimStatus status;
			public float playSpeed = 1.0f;
			public bool loop;
			public bool nonStop;
			public int startPlayTime;
			public int endPlayTime;
			public bool videoPaused;
			public int pdfPage;
			public bool interactMode;
			/// <summary>
			/// Unix timestamp from objectSystem.timestampProcedureInit, which Init sets when its
			/// coroutine succeeds.
			/// </summary>
			public ulong timestampInit;
			/// <summary>
			/// Step uids of the current flow. It is null, like optionals, when the status was taken
			/// with includeOptionals false.
			/// </summary>
			public List<int> currentFlow;
			public int curFlowNumber;
			public int maxFlowNumber;
			public int maxStepNumber;
			public List<InteractiveCommand.OptionalStatus> optionals;

			/// <summary>
			/// Only the step count is checked. A status from a procedure with the same count but
			/// different content passes.
			/// </summary>
			public bool IsCompatibleWith(AnimationEngine engine)
			{
				if (maxStepNumber != engine.maxStepNumber)
				{
					Debug.LogWarning("Obsolete status, not compatible with current procedure, skipping");
					return false;
				}

				return true;
			}

			public override string ToString()
			{
				return $"status {status}, curTime {curTime}, playSpeed {playSpeed}, loop {loop}, startPlayTime {startPlayTime}, endPlayTime {endPlayTime}, videoPaused {videoPaused}, interactMode {interactMode}, nonStop {nonStop}";
			}
		}
		
		/// <summary>
		/// With includeOptionals false, currentFlow and optionals stay null.
		/// SetCurrentAnimationStatus then skips the flow restore and the timeline rebuild.
		/// </summary>
		public SerializableAnimationStatus GetCurrentAnimationStatus(bool includeOptionals = true)
		{
			return new SerializableAnimationStatus
			{
				guid = sessionGuid,
				checklistVersion = checklistPlayer?.checklistVersion,
				language = language,
				curTime = curTime,
				status = status,
				playSpeed = playSpeed,
				loop = loop,
				nonStop = nonStop,
				startPlayTime = startPlayTime,
				endPlayTime = endPlayTime,
				videoPaused = anim.objectSystem.GetVideoPauseStatus(),
				pdfPage = anim.objectSystem.GetPdfPage(),
				interactMode = interactMode,
				timestampInit = anim.objectSystem.timestampProcedureInit,
				currentFlow = includeOptionals ? anim.GetCurrentFlowUids() : null,
				optionals = includeOptionals ? GetOptionalStatuses() : null,
				curFlowNumber = currentFlowStepNumber,
				maxFlowNumber = anim.longestPathLength,
				maxStepNumber = maxStepNumber,
			};
		}

		/// <summary>
		/// Order matters: guid, init timestamp, command statuses, speed and the three mode flags
		/// come first, so the later Play uses the restored loop value. When both a flow and
		/// optional statuses are present, the timelines are rebuilt from scratch in a coroutine and
		/// playback state is applied when it ends. Otherwise it is applied at once.
		/// </summary>
		public void SetCurrentAnimationStatus(SerializableAnimationStatus newStatus)
		{
			if (!isReady)
			{
				Debug.LogWarning($"SetCurrentAnimationStatus called on an unready player");
				// Raised even on an unready engine, so a caller waiting for onSetStatusDone gets
				// it here too.
				if (onSetStatusDone != null)
					onSetStatusDone();
				return;
			}
			if (string.IsNullOrEmpty(newStatus.guid))
			{
				newStatus.guid = Guid.NewGuid().ToString();
			}
			sessionGuid = newStatus.guid;

			anim.objectSystem.timestampProcedureInit = newStatus.timestampInit;
			SetOptionalStatuses(newStatus.optionals);
			playSpeed = newStatus.playSpeed;
			SetLoopStatus(newStatus.loop);
			SetNonStopStatus(newStatus.nonStop);
			SetInteractMode(newStatus.interactMode);

			if (newStatus.currentFlow != null && newStatus.currentFlow.Any())
			{
				anim.SetCurrentFlowByUids(newStatus.currentFlow);
				if (newStatus.optionals != null && newStatus.optionals.Any())                      
				{
					// Full rebuild, because the restored flow can enable steps whose commands are
					// not in the current timelines.
					var updateTimeline = PrepareTimelineForEnabledSteps(null, true);
					if (updateTimeline != null)
					{
						updateTimeline.endEvent += () => NewStatusReadyToPlay(newStatus);
						updateTimeline.Run(false);
						return;
					}
				}
			}
			NewStatusReadyToPlay(newStatus);
		}

		/// <summary>
		/// Both playing states replay from the saved time to the saved end. Paused plays and then
		/// pauses, so the window is set as well. Any other status stops, jumps to the time and
		/// takes the saved status directly, for example Idle or Editing.
		/// </summary>
		private void NewStatusReadyToPlay(SerializableAnimationStatus newStatus)
		{
			switch (newStatus.status)
			{
				case AnimStatus.Playing:
					Play(newStatus.curTime, newStatus.endPlayTime, loop);
					break;
				case AnimStatus.PlayingInteractive:
					// The video pause state is restored only for an interactive status.
					anim.objectSystem.SetVideoPauseStatus(newStatus.videoPaused);
					Play(newStatus.curTime, newStatus.endPlayTime, loop);
					break;
				case AnimStatus.Paused:
					Play(newStatus.curTime, newStatus.endPlayTime, loop);
					Pause();
					break;
				default:
					Stop();
					GoToTime(newStatus.curTime);
					status = newStatus.status;
					break;
			}
			anim.objectSystem.SetPdfPage(newStatus.pdfPage);
			// Set after Play, which had set startPlayTime to the saved curTime. With a saved
			// window 3000..5000 and curTime 4000, Play sets 4000 and this restores 3000, so a loop
			// returns to 3000.
			startPlayTime = newStatus.startPlayTime;
			if (onSetStatusDone != null)
				onSetStatusDone();
		}

		/// <summary>
		/// Also drops the engine's own handlers that PrepareAnimation and SetAR_Mode add to
		/// onStepChange and onCameraLockChanged. Camera and AR updates on step change then stop
		/// until they are added again.
		/// </summary>
		public void RemoveAllEvents()
		{
			onReady = null;
			onClose = null;
			onError = null;
			onPlay = null;
			onStop = null;
			onPause = null;
			onResume = null;
			onCompleted = null;
			onLooping = null;
			onSeekDone = null;
			onSetStatusDone = null;
			onStepDone = null;
			onStepChange = null;
			onProcedureCompleted = null;
			onCameraLockChanged = null;
			onLoopStatusChanged = null;
			onNonStopStatusChanged = null;
			onInteractModeChanged = null;
			onInteractionBegin = null;
			onInteractionEnd = null;
		}

		/// <summary>
		/// Calls OnDestroy to stop a running init and free preloaded files while anim is still set.
		/// interactMode, hideMeshesForAR, checklistPlayer and event subscriptions survive, and the
		/// next Init pushes the two flags onto the new object system.
		/// </summary>
		public void Clean()
		{
			OnDestroy();

			anim = null;
			commandTimelines.Clear();
			curStep = null;
			curTime = 0;
			curFracTime = 0;
			isCameraLocked = true;
			playSpeed = 1.0f;
			loop = false;
			nonStop = false;
			startPlayTime = 0;
			interactiveCommands.Clear();
			status = AnimStatus.Uninitialized;
		}

		/// <summary>
		/// onClose fires before Stop and Clean, so handlers still see anim and the current status.
		/// </summary>
		public void Close()
		{
			if (onClose != null)
				onClose();
			Stop();
			Clean();
		}

		#region PLAYER CONTROLLING FUNCTIONS
		/// <summary>
		/// Takes a step uid, and uid 0 is ignored. It plays only that step's window, so without
		/// loop or nonStop playback ends Idle at the step's end.
		/// </summary>
		public void PlayStep(int step, bool loop = false) //step uid
		{
			Debug.Log($"PlayStep step {step}");
			if (step == 0)
				return;

			DorleniaStep curStep = anim.GetStepByUid(step);
			if (curStep == null)
				return;
			if (!curStep.enabled)
				Debug.LogError("TODO");

			Play(curStep.absoluteStartTime, curStep.absoluteEndTime, loop);
		}
		/// <summary>
		/// A step with conditions takes its destination from a BranchCommand. In interact mode that
		/// is the first one whose condition is fulfilled, otherwise the main branch, and with no
		/// match nothing happens. A disabled destination is refused with an error.
		/// </summary>
		public void PlayNextStep(bool loop = false)
		{
			if (curStep == null)
				return;

			int nextStepUid;
			if (curStep.hasConditions)
			{
				BranchCommand branch;
				if (interactMode)
					branch = curStep.commands.FirstOrDefault(c => c is BranchCommand b && b.isConditionFulfilled) as BranchCommand;
				else
					branch = curStep.commands.FirstOrDefault(c => c is BranchCommand b && b.IsMainBranch()) as BranchCommand;
				if (branch == null)
					return;
				nextStepUid = branch.destinationStep;
			}
			else
				nextStepUid = curStep.nextStepUid;

			if (nextStepUid == DorleniaStep.NO_NEXT_STEP)
				return;
			
			DorleniaStep destStep = anim.GetStepByUid(nextStepUid);
			if (destStep != null)
			{
				if (!destStep.enabled)
				{
					Debug.LogError($"next step not ready, curStep.uid={curStep.uid}, nextStep={curStep.nextStepUid}, procedure {anim.name}");
					return;
				}
				Play(destStep.absoluteStartTime, destStep.absoluteEndTime, loop);
			}
			else
				Debug.LogWarning($"step guid {nextStepUid} not found in procedure {anim.name}");
		}
		/// <summary>
		/// Follows prevExecutedStep, the step that led here in the current flow, not the previous
		/// step by order. It passes the engine's current loop flag.
		/// </summary>
		public void PlayPrevStep()
		{
			if (curStep == null || curStep.prevExecutedStep == null)
				return;
			
			DorleniaStep destStep = curStep.prevExecutedStep;
			Play(destStep.absoluteStartTime, destStep.absoluteEndTime, loop);
		}

		/// <summary>
		/// Plays from time to the end of the procedure.
		/// </summary>
		public void Play(int time = 0, bool loop = false)
		{
			Play(time, anim.duration, loop);
		}
		/// <summary>
		/// Old interactions are stopped first, so they do not hold the clock at the new position.
		/// An endTime at or below startTime is forced to startTime + 1, so the window is never
		/// empty. Under nonStop the window is the whole procedure whatever is asked. The Seek keeps
		/// the status, and Playing is set only afterwards.
		/// </summary>
		public void Play(int startTime, int endTime, bool loop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Play called on an unready player");
				return;
			}
				
			StopInteraction();
			if (endTime <= startTime)
			{
				Debug.LogError($"invalid endTime {endTime}, must be bigger than startTime {startTime}");
				endTime = startTime + 1;
			}
			if (nonStop)
			{
				startPlayTime = 0;
				endPlayTime = anim.duration;
			}
			else
			{
				startPlayTime = startTime;
				endPlayTime = endTime;
			}
			this.loop = loop;
			Seek(startTime, AnimStatus.Uninitialized, true);
			status = AnimStatus.Playing;
			if (onPlay != null)
				onPlay();
		}

		/// <summary>
		/// Interactions are always stopped. Only the playing and paused states become Idle and
		/// raise onStop, while Idle and Editing stay as they are.
		/// </summary>
		public void Stop()
		{
			StopInteraction();
			if (status == AnimStatus.Playing || status == AnimStatus.PlayingInteractive || status == AnimStatus.Paused)
			{
				status = AnimStatus.Idle;
				if (onStop != null)
					onStop();
			}
		}
		/// <summary>
		/// Ignored during an interaction, so the clock cannot be paused while it is following
		/// interaction progress.
		/// </summary>
		public void Pause()
		{
			if (isInteracting)
				return;
			StopInteraction();
			if (status == AnimStatus.Playing)
			{
				status = AnimStatus.Paused;
				if (onPause != null)
					onPause();
			}
		}
		public void Resume()
		{
			StopInteraction();
			if (status == AnimStatus.Paused)
			{
				status = AnimStatus.Playing;
				if (onResume != null)
					onResume();
			}
		}

		/// <summary>
		/// With newStatus Uninitialized the current status is kept. Otherwise the engine stops,
		/// moves and takes newStatus. If landing started an interaction, the requested status is
		/// held in afterInterationStatus and ProceedAfterInteraction applies it. With
		/// resetInteractions false, the current interactive commands stay and no new ones are taken
		/// on.
		/// </summary>
		public void Seek(int time, AnimStatus newStatus = AnimStatus.Uninitialized, bool resetInteractions = true)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}

			if (newStatus != AnimStatus.Uninitialized)
			{
				Stop();
				GoToTime(time, resetInteractions);
				if (isInteracting)
					afterInterationStatus = newStatus;
				else
					status = newStatus;
			}
			else
				GoToTime(time, resetInteractions);
			
			SignalSeekDone();
		}
		/// <summary>
		/// time counts back from the end: with duration 10000 and time 500 the clock goes to 9500.
		/// Status changes only when stop is true.
		/// </summary>
		public void SeekBeforeEnd(int time, bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();
			GoToTime(anim.duration - time);
			SignalSeekDone();
		}
		/// <summary>
		/// A disabled destination is not on the current flow. The flow is rebuilt back to the base
		/// step through its prevStep chain, and the seek happens when that rebuild ends. If no
		/// rebuild is possible, the seek runs at once on the existing timelines.
		/// </summary>
		public void SeekStepStart(int stepUid, bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();
			
			DorleniaStep destStep = anim.GetStepByUid(stepUid);
			if (destStep == null)
			{
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			
			if (!destStep.enabled)
			{
				var updateTimeline = RebuildTimelineToReachStep(destStep);
				if (updateTimeline != null)
				{
					updateTimeline.endEvent += () =>
					{
						GoToTime(destStep.absoluteStartTime);
						SignalSeekDone();
					};
					updateTimeline.Run(false);
					return;
				}
			}
	
			GoToTime(destStep.absoluteStartTime);
			SignalSeekDone();
		}
		/// <summary>
		/// Needs curStep. In interact mode a conditional step has no fixed successor, so the method
		/// only signals done without moving. Outside interact mode it follows the main branch, and
		/// a main branch with NO_NEXT_STEP signals done without moving.
		/// </summary>
		public void SeekNextStepStart(bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();

			DorleniaStep destStep;
			if (curStep.hasConditions)
			{
				if (interactMode)
				{
					SignalSeekDone();
					return;
				}
				else
				{
					BranchCommand branch = curStep.commands.FirstOrDefault(c => c is BranchCommand b && b.IsMainBranch()) as BranchCommand;
					if (branch.destinationStep != DorleniaStep.NO_NEXT_STEP)
						destStep = anim.GetStepByUid(branch.destinationStep);
					else
					{
						if (onSeekDone != null)
						{
							onSeekDone();
						}
						return;
					}
				}
			} 
			else
				destStep = anim.GetStepByUid(curStep.nextStepUid);

			if (destStep != null)
			{
				if (!destStep.enabled)
					Debug.LogError("TODO");
				GoToTime(destStep.absoluteStartTime);
			}
			else
				Debug.LogWarning($"step guid {curStep.nextStepUid} not found in procedure {anim.name}");
			SignalSeekDone();
		}
		/// <summary>
		/// prevExecutedStep is null for a step reached without a predecessor, such as the start of
		/// the flow. That case logs and signals done without moving.
		/// </summary>
		public void SeekPrevStepStart(bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();

			DorleniaStep destStep = curStep.prevExecutedStep;
			if (destStep == null)
			{
				Debug.LogError($"SeekPrevStepStart called with prevStep null, from step {curStep.uid}");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}

			GoToTime(destStep.absoluteStartTime);
			SignalSeekDone();
		}

		/// <summary>
		/// Searches all steps, enabled or not, for the first with the given flowStepNumber.
		/// FindStepFromFlowNumber accepts only enabled steps. Stop is applied only after a step is
		/// found.
		/// </summary>
		public void SeekStepStartByFlowNumber(int step, bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}

			DorleniaStep destStep = anim.steps.FirstOrDefault(x => x.flowStepNumber == step);
			if (destStep == null)
			{
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();

			if (!destStep.enabled)
				Debug.LogError("TODO");

			GoToTime(destStep.absoluteStartTime);
			SignalSeekDone();
		}
		/// <summary>
		/// Like SeekStepStart, including the rebuild for a disabled step, but lands on
		/// absoluteEndTime. With commands applied at step end, that is where onStepDone and
		/// completion fire.
		/// </summary>
		public void SeekStepEnd(int step, bool stop = false)
		{
			if (!isReady)
			{
				Debug.LogError($"Seek called on an unready player");
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}
			if (stop)
				Stop();

			DorleniaStep destStep = anim.GetStepByUid(step);
			if (destStep == null)
			{
				if (onSeekDone != null)
				{
					onSeekDone();
				}
				return;
			}

			if (!destStep.enabled)
			{
				var updateTimeline = RebuildTimelineToReachStep(destStep);
				if (updateTimeline != null)
				{
					updateTimeline.endEvent += () =>
					{
						GoToTime(destStep.absoluteEndTime);
						SignalSeekDone();
					};
					updateTimeline.Run(false);
					return;
				}
			}
			
			GoToTime(destStep.absoluteEndTime);
			SignalSeekDone();
		}

		/// <summary>
		/// When commands apply at step end and the landing started an interaction, onSeekDone is
		/// held until ProceedAfterInteraction. The caller then hears about it only after the
		/// interaction. With commands applied at step start it fires at once.
		/// </summary>
		private void SignalSeekDone()
		{
			if (!isInteracting || anim.objectSystem.enableCommandsAtStepStart)
			{
				if (onSeekDone != null)
					onSeekDone();
			}
			else
				signalSeekDoneAfterInteraction = true;
		}

		/// <summary>
		/// The event fires only on a real change. Locking re-applies the current step's camera
		/// through OnCameraLockChanged.
		/// </summary>
		public void SetCameraLock(bool locked)
		{
			if (locked != isCameraLocked)
			{
				isCameraLocked = locked;
				if (onCameraLockChanged != null)
					onCameraLockChanged(isCameraLocked);
			}
		}

		/// <summary>
		/// Resets the window to the current step, or to the first step in the list when there is
		/// none, or to the whole procedure under nonStop. It acts only while playing or paused, or
		/// at any time for 2D procedures, so an idle 3D engine keeps its window.
		/// </summary>
		private void AdjustLoopTime()
		{
			if (isPlaying || isPaused || anim.procedureType == ProcedureType.PROC_2D)
			{
				if (nonStop)
				{
					startPlayTime = 0;
					endPlayTime = anim.duration;
				}
				else
				{
					startPlayTime = (curStep != null ? curStep.absoluteStartTime : anim.steps[0].absoluteStartTime);
					endPlayTime = (curStep != null ? curStep.absoluteEndTime : anim.steps[0].absoluteEndTime);
				}
			}
		}
		/// <summary>
		/// Toggling also resets the window. Turning loop on during Play(0, duration) narrows the
		/// window to the current step.
		/// </summary>
		public void SetLoopStatus(bool loopActive)
		{
			if (loopActive != loop)
			{
				loop = loopActive;
				AdjustLoopTime();
				if (onLoopStatusChanged != null)
					onLoopStatusChanged(loop);
			}
		}

		/// <summary>
		/// Turning nonStop off while playing narrows the window from the whole procedure to the
		/// current step.
		/// </summary>
		public void SetNonStopStatus(bool nonStopActive)
		{
			if (nonStopActive != nonStop)
			{
				nonStop = nonStopActive;
				AdjustLoopTime();
				if (onNonStopStatusChanged != null)
					onNonStopStatusChanged(nonStop);
			}
		}

		/// <summary>
		/// StopInteraction runs before the flag changes, and raises onInteractionEnd while the
		/// status is still PlayingInteractive. Turning the mode off then drops that status to
		/// Playing, so Update advances the clock normally.
		/// </summary>
		public void SetInteractMode(bool newInteractActive)
		{
			if (newInteractActive != interactMode)
			{
				StopInteraction();
				interactMode = newInteractActive;
				if (isInteracting && !newInteractActive)
				{
					status = AnimStatus.Playing;
				}
				if (anim?.objectSystem != null)
					anim.objectSystem.interactionEnabled = interactMode;
				if (onInteractModeChanged != null)
					onInteractModeChanged(interactMode);
			}
		}

		// AR MODE
		public bool hideMeshesForAR { get; private set; } = false;
		/// <summary>
		/// The equality check keeps the step-change handler from being added twice. Enabling
		/// applies visibility for the current step and again on every step change. Disabling shows
		/// all models and removes the handler.
		/// </summary>
		public void SetAR_Mode(bool enableAR = true)
		{
			if (enableAR == hideMeshesForAR)
				return;
			hideMeshesForAR = enableAR;
			if (anim?.objectSystem != null)
				anim.objectSystem.AR_mode = hideMeshesForAR;
			if (enableAR)
			{
				SetAR_VisibilityForStep(currentStepUid);
				onStepChange += SetAR_VisibilityForStep;
			}
			else
			{
				ResetAR_Visibility();
				onStepChange -= SetAR_VisibilityForStep;
			}
		}

		void ResetAR_Visibility()
		{
			foreach (GameObject model in anim.objectSystem.EnumerateModelGameobjects())
			{
				model.RecursiveShow(true);
			}
		}
		
		/// <summary>
		/// The order decides the result. Every model is hidden, then renderers of the step's moving
		/// objects are enabled, including inactive children. Next come ARObjectON renderers, then
		/// ARObjectOFF renderers are disabled, so OFF wins over an object listed in both. Only the
		/// object's own renderer is touched for the ON and OFF lists.
		/// </summary>
		void SetAR_VisibilityForStep(int stepUid)
		{
			DorleniaStep step = anim.GetStepByUid(stepUid);
			if (step == null)
				return;

			foreach (GameObject model in anim.objectSystem.EnumerateModelGameobjects())
			{
				model.RecursiveHide(true);
			}
			
			foreach (ObjectID obj in step.movingObjects)
			{
				if (obj.gameObject != null)
				{
					Renderer[] renderers = obj.gameObject.GetComponentsInChildren<Renderer>(true);
					foreach (Renderer r in renderers)
					{
						r.enabled = true;
					}
				}
			}
			if (step.ARObjectON != null)
			{
				foreach (ObjectID obj in step.ARObjectON)
				{
					if (obj.gameObject != null)
					{
						Renderer r = obj.gameObject.GetComponent<Renderer>();
						if (r != null)
							r.enabled = true;
					}
				}
			}
			if (step.ARObjectOFF != null)
			{
				foreach (ObjectID obj in step.ARObjectOFF)
				{
					if (obj.gameObject != null)
					{
						Renderer r = obj.gameObject.GetComponent<Renderer>();
						if (r != null)
							r.enabled = false;
					}
				}
			}
		}
		#endregion

		#region INIT
		/// <summary>
		/// Init's serial chain. It is non-null while running and set to null by its endEvent or by
		/// OnDestroy.
		/// </summary>
		private SerialCoroutine initCoroutine = null;
		/// <summary>
		/// Multiplier on real unscaled time: at 2, each real millisecond moves the clock 2 ms.
		/// Saved and restored with the status.
		/// </summary>
		public float playSpeed = 1.0f;
		/// <summary>
		/// One entry per object and command type, filled in place by PopulateTimelinesThread and
		/// rebuilt on branching. GoToTime walks every entry.
		/// </summary>
		private List<CommandTimeline> commandTimelines = new List<CommandTimeline>();

		/// <summary>
		/// Also called by Clean, so it must tolerate being run while the component stays alive.
		/// </summary>
		void OnDestroy()
		{
			if (initCoroutine != null)
			{
				initCoroutine.Stop();
				initCoroutine = null;
			}
			
			if (anim?.objectSystem != null)
			{
				anim.objectSystem.FreePreloadedFiles(anim);
			}
		}
		public void SetSessionGuid(string guid)
		{
			sessionGuid = guid;
		}

		/// <summary>
		/// Makes sure onReady is raised once per Init. That happens either when init succeeds, or,
		/// when init ended inside an interaction, in ProceedAfterInteraction.
		/// </summary>
		bool onReadyCalled = false;
		/// <summary>
		/// Stages run in order: command dictionary, optional text translation, timeline population,
		/// SetMaterial and highlight adjustment, PrepareAnimation, asset preload and optional media
		/// translation. Weights scale the progress popup. Population must come before
		/// PrepareAnimation, which sorts the timelines and applies the start time.
		/// </summary>
		public void Init(DorleniaAnimation anim, 
			bool showPopup = true, 
			string language = null, 
			ProcedureTranslationData translationData = null)
		{
			Clean();
			onReadyCalled = false;
			sessionGuid = Guid.NewGuid().ToString();
			this.language = language;

			this.anim = anim;
			anim.objectSystem.interactionEnabled = interactMode;
			anim.objectSystem.AR_mode = hideMeshesForAR;
			initCoroutine = new SerialCoroutine();
			

			DelegateThread commandsDictionary = new DelegateThread(BuildCommandsDictionary, 0);
			initCoroutine.AddChildCoroutine(commandsDictionary);

			if (translationData != null)
			{
				this.language = translationData.language;
				DelegateThread translationSetup = new DelegateThread(() => ProcedureTranslation.SetLanguageInProcedure(anim, translationData), 0);
				initCoroutine.AddChildCoroutine(translationSetup);
			}
			
			PopulateTimelinesThread populateTimelines = new PopulateTimelinesThread(commandTimelines, anim);
			populateTimelines.SetWeight(1);
			initCoroutine.AddChildCoroutine(populateTimelines);

			AdjustSetMaterialTimelinesCoroutine adjustSetMaterialCommands = new AdjustSetMaterialTimelinesCoroutine(commandTimelines, anim);
			adjustSetMaterialCommands.SetWeight(10);
			initCoroutine.AddChildCoroutine(adjustSetMaterialCommands);

			AdjustHighlightTimelinesThread adjustHighlights = new AdjustHighlightTimelinesThread(commandTimelines);
			adjustHighlights.SetWeight(30);
			initCoroutine.AddChildCoroutine(adjustHighlights);

			
			initCoroutine.AddChildCoroutine(new DelegateCoroutine(PrepareAnimation, 0));
			if (anim.objectSystem != null)
			{
				BaseCoroutine preloadAssetsCoroutine = anim.objectSystem.GetPreloadFilesCoroutine(anim, this.language);
				if (preloadAssetsCoroutine != null)
				{
					preloadAssetsCoroutine.SetWeight(10);
					initCoroutine.AddChildCoroutine(preloadAssetsCoroutine);
				}
				if (translationData != null)
				{
					BaseCoroutine translationMedia = new DelegateCoroutine(() => ProcedureTranslation.SetLanguageInSceneMedia(translationData, anim.objectSystem), 0);
					initCoroutine.AddChildCoroutine(translationMedia);
				}
			}
			// For 3D, an interaction at the start time leaves the status PlayingInteractive.
			// onReady then waits for ProceedAfterInteraction, which restores Idle from
			// afterInterationStatus. For 2D the status is set to Idle even in that case.
			initCoroutine.successEvent += () =>
			{
				if (showPopup)
					PopupManager.mainPopup.Close(false);
				anim.objectSystem.timestampProcedureInit = TimeUtility.DateTimeToUnixTimeStamp(DateTime.UtcNow);
				if (!isInteracting || anim.procedureType == ProcedureType.PROC_2D)
				{
					status = AnimStatus.Idle;
					if (onReady != null)
						onReady();
					onReadyCalled = true;
				}
			};
			// onError takes precedence, and the alert popup opens only when no handler listens.
			// The status stays Uninitialized, so Play and Seek keep refusing.
			initCoroutine.failureEvent += (errorCode, errorMsg) =>
			{
				Debug.LogError(errorMsg);
				if (onError != null)
				{
					onError(errorMsg);
				}
				else
					PopupManager.mainPopup.Open("ERROR_PREPARE_PROCEDURE", PopupManager.PopupType.alert, false, false);
			};
			initCoroutine.endEvent += () => initCoroutine = null;

			if (showPopup)
			{
				var popup = PopupManager.mainPopup.Open("PREPARING_PROCEDURE", PopupManager.PopupType.progress, false, false);
				popup.setPercentageProvider(initCoroutine);
			}

			initCoroutine.Run(false);
		}

		#region CHECKLIST
		public bool checklistEnabled => checklistPlayer != null && anim != null && anim.HasChecklist();
		public ChecklistPlayer checklistPlayer { get; private set; }
		public bool autoOpenChecklist { get; private set; } = true;

		public void SetChecklistPlayer(ChecklistPlayer checklistPlayer, bool autoOpen = true)
		{
			this.checklistPlayer = checklistPlayer;
			autoOpenChecklist = autoOpen;
		}
		#endregion


		/// <summary>
		/// Removes commands starting after the given step's end and drops timelines left empty, so
		/// GoToTime can rely on a first command. With the step ending at 5000, a command starting
		/// at 5000 stays and one at 5001 goes.
		/// </summary>
		public void CleanTimelineAfter(DorleniaStep curStep)
		{
			foreach (CommandTimeline timeline in commandTimelines)
			{
				timeline.commands.RemoveAll(x => x.absoluteStartTime > curStep.absoluteEndTime);
			}

			commandTimelines.RemoveAll(x => !x.commands.Any());
		}

		/// <summary>
		/// Registers commands of all steps, enabled or not.
		/// </summary>
		private void BuildCommandsDictionary()
		{
			foreach (DorleniaStep step in anim.steps)
			{
				foreach (BaseCommand command in step.commands)
				{
					anim.AddCommandInDictionary(command);
				}
			}
		}
		/// <summary>
		/// Each timeline sorts its commands and fills gaps in Move and SetMaterial commands. This
		/// must run after population and before GoToTime, which relies on the order.
		/// </summary>
		private void PrepareTimelines()
		{
			foreach (CommandTimeline timeline in commandTimelines)
			{
				timeline.Init(this);
			}
		}
		/// <summary>
		/// Runs while the status is still Uninitialized, so in 3D the only interaction the start
		/// can trigger is one at BASE_STEP_TIME_MS. The start is FIRST_STEP_START_MS when
		/// skipStepZero is set, else BASE_STEP_TIME_MS.
		/// </summary>
		private void PrepareAnimation()
		{
			PrepareTimelines();
			anim.ResetUsedModelsTransform();
			onStepChange += OnStepChangeEvent;
			onCameraLockChanged += OnCameraLockChanged;
			int startTime = anim.objectSystem.skipStepZero ? DorleniaAnimation.FIRST_STEP_START_MS : DorleniaAnimation.BASE_STEP_TIME_MS;
			GoToTime(startTime);
		}

		public void ResetUsedModelsTransform(bool applyBaseStep = true)
		{
			anim.ResetUsedModelsTransform();
			if (applyBaseStep)
			{
				GoToTime(DorleniaAnimation.BASE_STEP_TIME_MS);
			}
		}

		/// <summary>
		/// Valid indices are 1 to steps.Count - 1, plus 0 when acceptStepZero is true.
		/// </summary>
		private bool ValidateStep(int step, bool acceptStepZero)
		{
			if (step == 0 && !acceptStepZero)
			{
				Debug.LogWarning("step zero isn't valid");
				return false;
			}

			if (step < 0)
			{
				Debug.LogWarning("a negative step is not valid");
				return false;
			}
			if (step >= anim.steps.Count)
			{
				Debug.LogWarning("step " + step + "unavailable, the animation has " + anim.steps.Count + " steps");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Two passes over the sorted commands, which must all be MoveCommand. The forward pass
		/// gives a command without movement the end pose of the nearest earlier moving one. The
		/// backward pass gives the commands before the first moving one its start pose. With A (no
		/// move), B (P1 to P2) and C (no move): C holds at P2 and A at P1, each with start equal to
		/// end. Orientation is handled the same way.
		/// </summary>
		private void AdjustMoveCommandTimeline(CommandTimeline timeline)
		{
			Vector3 curPos = Vector3.zero;
			Quaternion curOrient = Quaternion.identity;
			bool havePos = false;
			bool haveOrient = false;

			//search the first move command available to move and rotate the object (sorted by timing)
			foreach (MoveCommand c in timeline.commands)
			{
				if (c.moveEnabled)
				{
					curPos = c.endPos;
					havePos = true;
				}
				else if (havePos)
				{
					c.moveEnabled = true;
					c.startPos = c.endPos = curPos;
				}

				if (c.rotationEnabled)
				{
					curOrient = c.endOrientation;
					haveOrient = true;
				}
				else if (haveOrient)
				{
					c.rotationEnabled = true;
					c.SetOrientation(curOrient);
				}
			}
			//search the last move command available to move and rotate the object (sorted by timing)
			for (int j = timeline.commands.Count - 1; j >= 0; j--)
			{
				MoveCommand c = timeline.commands[j] as MoveCommand;
				if (c.moveEnabled)
				{
					curPos = c.startPos;
					havePos = true;
				}
				else if (havePos)
				{
					c.moveEnabled = true;
					c.startPos = c.endPos = curPos;
				}

				if (c.rotationEnabled)
				{
					curOrient = c.startOrientation;
					haveOrient = true;
				}
				else if (haveOrient)
				{
					c.rotationEnabled = true;
					c.SetOrientation(curOrient);
				}
			}
		}
		/// <summary>
		/// Chains materials along the timeline: each command starts with the previous command's end
		/// material and color. The first starts from the object's initial material, with white as
		/// the color when none is reported.
		/// </summary>
		private void AdjustSetMaterialCommandTimeline(CommandTimeline timeline)
		{
			string lastMat;
			string lastColor = Color.white.ToHexString();

			if (anim.objectSystem.GetInitialMaterial(timeline.objectID, out lastMat, out Color originalColor))
				lastColor = originalColor.ToHexString();

			foreach (SetMaterialCommand c in timeline.commands)
			{
				c.startMaterial = lastMat;
				c.SetStartColor(lastColor);
				lastMat = c.endMaterial;
				lastColor = c.endColor;
			}
		}
		#endregion

		#region UTILITIES

		public DorleniaStep FindStepFromFlowNumber(int flowNumber)
		{
			return anim.steps.FirstOrDefault(x => x.enabled && x.flowStepNumber == flowNumber);
		}
		/// <summary>
		/// Last step on the main path visited from the current step.
		/// </summary>
		public DorleniaStep GetLastStep()
		{
			return anim.MainPathVisit(currentStepUid).LastOrDefault();
		}

		/// <summary>
		/// An unknown uid gives BASE_STEP_TIME_MS. A disabled step still returns its stored start,
		/// with an error log.
		/// </summary>
		public int GetStepStartTime(int stepUid)
		{
			DorleniaStep destStep = anim.GetStepByUid(stepUid);
			if (destStep != null)
			{
				if (!destStep.enabled)
					Debug.LogError($"called GetStepStartTime for the disabled step {stepUid}");
				return destStep.absoluteStartTime;
			}

			return DorleniaAnimation.BASE_STEP_TIME_MS;
		}
		/// <summary>
		/// Keeps the last enabled step on the current path that starts at or before time, beginning
		/// from the base step. It stops at the first step starting later, so it relies on start
		/// times rising along the path. Starts 0, 1000 and 4000 with time 2500 give the step at
		/// 1000.
		/// </summary>
		private DorleniaStep GetStepFromTime(int time)
		{
			DorleniaStep prevStep = anim.GetStepByUid(DorleniaAnimation.BASESTEP_UID);//base step

			// we suppose we are going forward, so the sequence of commands is sorted by startTime
			foreach (DorleniaStep step in anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
			{
				if (!step.enabled)
					continue;
				if (time >= step.absoluteStartTime)
				{
					prevStep = step;
				}
				if (step.absoluteStartTime > time)
					break;
			}

			return prevStep;
		}

		#endregion

		#region INTERACTION
		public bool isCameraLocked { get; private set; } = true;
		/// <summary>
		/// Commands whose GoToTime asked for interaction. StopInteraction empties it.
		/// </summary>
		private List<BaseCommand> interactiveCommands = new List<BaseCommand>();
		/// <summary>
		/// Branch commands whose interval holds curTime, refilled on each GoToTime and consumed by
		/// Update after the clock moves.
		/// </summary>
		private List<BranchCommand> branchCommands = new List<BranchCommand>();
		/// <summary>
		/// Does not change the status, which callers set. onInteractionEnd fires only while the
		/// status is still PlayingInteractive.
		/// </summary>
		private void StopInteraction()
		{
			waitingAfterInteractionEnd = false;

			foreach (BaseCommand c in interactiveCommands)
			{
				c.StopInteraction();
			}
			interactiveCommands.Clear();
			if (isInteracting && onInteractionEnd != null)
				onInteractionEnd();
		}

		/// <summary>
		/// Mean of the commands' progress, clamped to 0..1, and 1 when none are waiting. Two
		/// commands at 0.5 and 1.0 give 0.75.
		/// </summary>
		private float InteractionProgress()
		{
			if (interactiveCommands.Count == 0)
				return 1;
			float progress = 0;
			foreach (BaseCommand c in interactiveCommands)
			{
				progress += c.InteractionProgress();
			}
			return Mathf.Clamp01(progress / interactiveCommands.Count);
		}
		#endregion

		#region UPDATE
		private bool checklistJustOpened = false;

		/// <summary>
		/// Unconfirmed checklist pages block completion. Otherwise the event fires on a step
		/// without a next step, at its begin or its end depending on enableCommandsAtStepStart.
		/// </summary>
		public void ManageProcedureCompletion()
		{
			if (checklistPlayer != null && !checklistPlayer.AreAllPagesConfirmed())
				return;
			if (anim.objectSystem.enableCommandsAtStepStart)
			{
				if (atStepBegin && onProcedureCompleted != null)
				{
					if (curStep.nextStepUid == DorleniaStep.NO_NEXT_STEP)
						onProcedureCompleted();
				}
			}
			else
			{
				if (atStepEnd && onProcedureCompleted != null)
				{
					if (curStep.nextStepUid == DorleniaStep.NO_NEXT_STEP)
						onProcedureCompleted();
				}
			}
		}

		/// <summary>
		/// -1 means no checklist page has been opened yet.
		/// </summary>
		private int lastChecklistOpened = -1;
		/// <summary>
		/// Bounds of the span over which Update interpolates the clock during an interaction.
		/// GoToTime sets them from the waiting commands.
		/// </summary>
		private int minInteractionBeginTime = 0;
		private int maxInteractionEndTime = 0;

		/// <summary>
		/// Core of all moves. wasAfterStepEnd is true when called again at the same whole time with
		/// no fraction, for example each frame while a 2D engine is idle. onStepDone and completion
		/// then do not repeat.
		/// </summary>
		private void GoToTime(int time, bool resetInteractions = true, float fracTime = 0.0f, bool openChecklistOnStepChange = false)
		{
			bool wasAfterStepEnd = curFracTime == 0f && curTime == time;
			curTime = time;
			curFracTime = fracTime;
			if (resetInteractions)
				StopInteraction();

			branchCommands.Clear();
			foreach (CommandTimeline timeline in commandTimelines)
			{
				// Timelines holding only base-step commands are applied only when time is 0 or
				// below.
				if (timeline.baseStepOnly && time > 0)
					continue;

				List<BaseCommand> commandsToExecute = new List<BaseCommand>();

				// apply the most recent valid command to keep consistency effect of old commands.
				// Assumes all commands are order by startTime
				if(timeline.commands[0].GetExecutionMode() == TimelineExecutionMode.ALWAYS)
				{
					commandsToExecute = timeline.commands;
				}
				else
				{
					BaseCommand lastCommand = null;
					// Scans in start order until a command starts after time. ALL_IN_RANGE
					// collects every command containing time, and other modes stop at the first
					// one. With intervals [1000,2000] and [3000,4000] at time 2500, none contains
					// the time, so the first command is applied, keeping its effect.
					foreach (BaseCommand command in timeline.commands)
					{
						if (lastCommand == null)
							lastCommand = command;

						if (command.GetAbsoluteStartTime() > time)
							break;

						lastCommand = command;
						if (command.IsInsideInterval(time))
						{
							if (command.GetExecutionMode() != TimelineExecutionMode.ALL_IN_RANGE)
								break;
							commandsToExecute.Add(command);
						}
					}
					// At a time before all commands, lastCommand is still the first command, so it
					// is applied as well.
					if(commandsToExecute.Count == 0)
						commandsToExecute.Add(lastCommand);
				}

				foreach (BaseCommand command in commandsToExecute)
				{
					try
					{
						if (command.IsInsideInterval(curTime) && command is BranchCommand)
							branchCommands.Add(command as BranchCommand);
						bool needInteraction = command.GoToTime(time, curFracTime);
						// In 3D, an interaction is taken before readiness only at
						// BASE_STEP_TIME_MS. 2D procedures take it at any time.
						if (anim.procedureType != ProcedureType.PROC_2D)
							needInteraction = needInteraction && (isReady || time == DorleniaAnimation.BASE_STEP_TIME_MS);
						if (resetInteractions && needInteraction)
						{
							interactiveCommands.Add(command);
							// The earlier status is saved only by the first interactive command,
							// so later ones do not store PlayingInteractive. Uninitialized becomes
							// Idle.
							if (status != AnimStatus.PlayingInteractive)
								afterInterationStatus = (status == AnimStatus.Uninitialized) ? AnimStatus.Idle : status;
							status = AnimStatus.PlayingInteractive;
						}
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
					}
				}
			}

			// The step is recomputed only when time leaves the current step or that step is
			// disabled.
			if (curStep == null || !curStep.enabled || !curStep.ContainsTime(time))
			{
				int prevStepUid = (curStep == null) ? int.MinValue : curStep.uid;
				DorleniaStep newStep = GetStepFromTime(time);

				// Update passes nonStop here. When the lookup returns the same step as before, its
				// checklist opens, repeats allowed, and playback pauses.
				if (openChecklistOnStepChange && newStep.uid == prevStepUid && OpenChecklistIfNeeded(curStep, true))
				{
					Pause();
				}
				curStep = newStep;
				if (anim.procedureType == ProcedureType.PROC_2D)
					AdjustLoopTime();

				// onStepChange fires only when the uid really changes.
				if (onStepChange != null && curStep.uid != prevStepUid)
					onStepChange(curStep.uid);
			}
			if (onStepDone != null && !wasAfterStepEnd)
			{
				if (anim.objectSystem.enableCommandsAtStepStart)
				{
					if (atStepBegin && onStepDone != null)
						onStepDone(curStep.uid);
				}
				else
				{
					if (atStepEnd && onStepDone != null)
						onStepDone(curStep.uid);
				}
			}
			if (onProcedureCompleted != null && !wasAfterStepEnd)
				ManageProcedureCompletion();

			// The span covers all waiting commands. Hidden target objects are forced active so the
			// user can interact with them.
			if (isInteracting)
			{
				minInteractionBeginTime = Int32.MaxValue;
				maxInteractionEndTime = Int32.MinValue;
				foreach (BaseCommand c in interactiveCommands)
				{
                    minInteractionBeginTime = Mathf.Min(minInteractionBeginTime, c.GetAbsoluteStartTime());
                    maxInteractionEndTime = Mathf.Max(maxInteractionEndTime, c.absoluteEndTime);

					if (c.InteractionRequireVisibleObject())
					{
                        if (c.objectID?.gameObject != null && !c.objectID.gameObject.activeInHierarchy)
                        {
                            Debug.LogWarning($"interactible object {c.objectID.modelGuid} mesh {c.objectID.meshId} hidden, forcing visible");
                            c.objectID.gameObject.ForceActiveInHierarchy();
                        }
                    }
				}
				if (onInteractionBegin != null)
					onInteractionBegin();
			}
		}

		/// <summary>
		/// During an interaction it moves only timelines whose chosen command allows it, picking
		/// one command per timeline as in GoToTime's default mode. It does nothing unless the
		/// procedure supports parallel commands.
		/// </summary>
		void InteractingGoToTime(int time)
		{
			if (!anim.supportsParallelCommands)
				return;

			if (!isInteracting)
			{
				Debug.LogError($"InteractingGotoTime called out of the interaction cycle");
				return;
			}
			foreach (CommandTimeline timeline in commandTimelines)
			{
				if (timeline.baseStepOnly && time > 0)
					continue;
				BaseCommand lastCommand = null;
				foreach (BaseCommand command in timeline.commands)
				{
					if (lastCommand == null)
						lastCommand = command;
					if (command.GetAbsoluteStartTime() > time)
						break;
					lastCommand = command;
					if (command.IsInsideInterval(time))
						break;
				}
				try
				{
					if (isInteracting && lastCommand.InteractionRequireVisibleObject() && lastCommand.IsInsideInterval(time) && !lastCommand.InteractionEnded())
					{
						if (lastCommand.objectID?.gameObject != null && !lastCommand.objectID.gameObject.activeInHierarchy)
						{
							lastCommand.objectID.gameObject.ForceActiveInHierarchy();
						}
					}
					
					if (lastCommand.CanProceedWhileInteracting())
						lastCommand.GoToTime(time, curFracTime);
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
				}
			}
		}

		/// <summary>
		/// Set when interactions ended but the object system asked to wait. Update then polls
		/// CanResumeAfterInteractionEnded before proceeding.
		/// </summary>
		bool waitingAfterInteractionEnd = false;
		/// <summary>
		/// Set by SignalSeekDone when onSeekDone must wait for the interaction to end.
		/// </summary>
		bool signalSeekDoneAfterInteraction = false;
		/// <summary>
		/// Status to restore when interactions end. GoToTime sets it and Seek overrides it.
		/// </summary>
		AnimStatus afterInterationStatus = AnimStatus.Idle;

		/// <summary>
		/// Jumps the clock to the latest interaction end and restores the deferred status; a
		/// procedure ending there completes. It then releases a held onSeekDone and, the first
		/// time, a held onReady.
		/// </summary>
		private void ProceedAfterInteraction()
		{
			// Only the clock fields move here. No command is re-applied, which the next GoToTime
			// from this time does.
			curTime = maxInteractionEndTime;
			curFracTime = 0;
			StopInteraction();
			//in case of status change requests, apply them after interaction end
			status = afterInterationStatus;
			ManageProcedureCompletion();
			if (signalSeekDoneAfterInteraction)
			{
				signalSeekDoneAfterInteraction = false;
				if (onSeekDone != null)
					onSeekDone();
			}
			if (!onReadyCalled)
			{
				onReadyCalled = true;
				if (onReady != null)
					onReady();
			}
		}
		#endregion

		#region 2D COMMANDS
		/// <summary>
		/// Editing view for 2D procedures. Only the given step is re-timed to start at
		/// STEP_INTERTIME_MS, and its commands are applied directly, bypassing the timelines.
		/// Editing then keeps Update from moving the clock.
		/// </summary>
		public void ImmediateApplyStepStart(int stepUid)
		{
			if (!isReady)
			{
				Debug.LogError($"ImmediateApplyStepStart called on an unready player");
				return;
			}
			if (anim.procedureType != ProcedureType.PROC_2D)
			{
				Debug.LogError($"ImmediateApplyStepStart can't be used for 3D/AR procedure");
				return;
			}

			DorleniaStep step = anim.GetStepByUid(stepUid);
			anim.objectSystem.Hide2DElements();
			step.RecalculateTimings(DorleniaAnimation.STEP_INTERTIME_MS);
			curTime = DorleniaAnimation.STEP_INTERTIME_MS;
			curFracTime = 0;
			foreach (BaseCommand command in step.commands)
			{
				command.GoToTime(curTime, curFracTime);
			}
			status = AnimStatus.Editing;
			curStep = step;
			if (onStepChange != null)
				onStepChange(curStep.uid);
		}
		#endregion
		
		/// <summary>
		/// Returns true whenever a checklist is due, even when opening is skipped because the page
		/// repeats, so callers still pause or return. canRepeatSamePage forces the same page to
		/// open again.
		/// </summary>
		public bool OpenChecklistIfNeeded(DorleniaStep step, bool canRepeatSamePage = false)
		{
			if (checklistPlayer != null && autoOpenChecklist && !checklistPlayer.isOpen && step != null && step.hasChecklist && checklistPlayer.StepNeedsChecklist(step))
			{
				//if at the new step we should open the same page proposed by the last step, we skip it
				if(canRepeatSamePage || lastChecklistOpened != step.checklistUid)
				{
					checklistPlayer.OpenPage(step.checklistUid);
				}
				lastChecklistOpened = step.checklistUid;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Gates come in order: a running branch rebuild, a moving camera, then checklists. After
		/// them a state machine handles the sync wait, interaction progress, normal playback and
		/// the 2D idle re-check.
		/// </summary>
		void Update()
		{
			if (prepareBranchCoroutine != null && prepareBranchCoroutine.running)
				return;
			if(anim == null || anim.objectSystem.IsCameraMoving())
				return;
			if (checklistPlayer != null)
			{
				// Resting on a step end, the first frame may reopen the same page and later frames
				// may not. Update still returns while a checklist is due, and leaving the step end
				// resets the flag.
				if (atStepEnd)
				{
					if(OpenChecklistIfNeeded(curStep, !checklistJustOpened))
					{
						checklistJustOpened = true;
						return;
					}
				}
				else
					checklistJustOpened = false;

				if (checklistPlayer.isOpen)
					return;
			}
			bool branchChecked = false;
			if (waitingAfterInteractionEnd)
			{
				if (anim.objectSystem.CanResumeAfterInteractionEnded())
				{
					foreach (BaseCommand c in interactiveCommands)
					{
						c.UpdateInteractionStatus();
					}
					ProceedAfterInteraction();
				}
			}
			else if (status == AnimStatus.PlayingInteractive)
			{
				// When every command has ended, or an optional step is skipping all interactions,
				// the engine proceeds or first waits for sync. Otherwise the clock is
				// interpolated: min 2000, max 6000 and progress 0.25 give 3000.
				if (interactiveCommands.Count > 0)
				{
					bool asyncEnded = true;
					foreach (BaseCommand c in interactiveCommands)
					{
						if (!c.InteractionEnded())
							asyncEnded = false;
						
						// se lo step in corso è di tipo optional, si e' premuto "continua senza interazioni" e l'interazione ha un suo continueScreen, chiudilo e continua.
						if(curStep.hasOptionals && c.ContinueSkippingAllInteractions())
						{
							asyncEnded = true;
							break;
						}
						
					}
					if (asyncEnded)
					{
						if(interactiveCommands.Any(x => x.InteractionRequireSync()) && anim.objectSystem.BeginWaitAfterInteractionEnded())
							waitingAfterInteractionEnd = true;
						else
							ProceedAfterInteraction();
					}
					else
					{
						curTime = Mathf.CeilToInt(Mathf.Lerp(minInteractionBeginTime, maxInteractionEndTime, InteractionProgress()));
						curFracTime = 0;
						InteractingGoToTime(curTime);
					}
				}
			}
			else if (status == AnimStatus.Playing)
			{
				// Unscaled time, so Time.timeScale does not change playback speed.
				float deltaTime = Time.unscaledDeltaTime;
				int newTime = curTime;
				float newFracTime = curFracTime + deltaTime * playSpeed * 1000;
				// With fraction 0.4, a 0.0166 s frame and speed 1, newFracTime is 17.0. That adds
				// 17 ms and leaves fraction 0.
				int addedTime = Mathf.FloorToInt(newFracTime);
				if (addedTime > 0)
				{
					newTime += addedTime;
					newFracTime -= addedTime;
				}

				bool procedureEnd;
				if (nonStop)
					procedureEnd = newTime >= anim.duration;
				else
					procedureEnd = newTime >= endPlayTime;

				bool looping = false;
				bool completed = false;
				if (procedureEnd)
				{
					// Under nonStop the clock jumps to the start of the step's nextStepUid. If
					// that step is not found, newTime stays past the end.
					if (nonStop && curStep.nextStepUid != DorleniaStep.NO_NEXT_STEP)
					{
						anim.objectSystem.InterruptAllInteractions();
						DorleniaStep nextStep = anim.GetStepByUid(curStep.nextStepUid);
						if (nextStep != null)
						{
							newTime = nextStep.absoluteStartTime;
							newFracTime = 0;
						}
					}
					else if (loop)
					{
						anim.objectSystem.InterruptAllInteractions();
						newTime = startPlayTime;
						newFracTime = 0;
						looping = true;
					}
					else
					{
						// The clock is clamped to the window end and the engine goes Idle.
						// onCompleted fires only after GoToTime, so handlers see the final state.
						newTime = (nonStop ? anim.duration : endPlayTime);
						newFracTime = 0;
						status = AnimStatus.Idle;
						completed = true;
					}
				}
				GoToTime(newTime, true, newFracTime, nonStop);

				if (looping && onLooping != null)
					onLooping();
				if (completed && onCompleted != null)
					onCompleted();

				branchChecked = true;
			}
			else if (status == AnimStatus.Idle && anim.procedureType == ProcedureType.PROC_2D)
			{
				GoToTime(curTime, true, 0f, false);
				branchChecked = true;
			}
			// In interact mode or 2D, a fulfilled condition wins over the main branch. Otherwise
			// only the main branch counts.
			if (branchChecked)
			{
				if (branchCommands.Any())
				{
					BranchCommand branchCommand;
					if (interactMode || anim.procedureType == ProcedureType.PROC_2D)
					{
						branchCommand = branchCommands.FirstOrDefault(x => x.isConditionFulfilled);
						if (branchCommand == null)
							branchCommand = branchCommands.FirstOrDefault(x => x.IsMainBranch());
					}
					else
						branchCommand = branchCommands.FirstOrDefault(x => x.IsMainBranch());
					if (branchCommand != null)
					{
						// Only the clock moves here. Commands are applied by the rebuild's
						// GoToTime for 2D, or by the next frame otherwise.
						curTime = branchCommand.absoluteEndTime;
						curFracTime = 0;
						if (!nonStop && curTime >= endPlayTime)
						{
							status = AnimStatus.Idle;
							if (onCompleted != null)
								onCompleted();
						}
						branchCommands.Clear();
						if (branchCommand.destinationStep != DorleniaStep.NO_NEXT_STEP)
						{
							BaseCoroutine branchCoroutine = PrepareNewBranch(branchCommand.destinationStep);
							if (branchCoroutine != null)
								branchCoroutine.Run(false);
						}
					}
				}
			}
		}

		#region BRANCHING
		/// <summary>
		/// Non-null while a flow rebuild runs. Update returns early during it, and a new request
		/// stops the old one.
		/// </summary>
		private SerialCoroutine prepareBranchCoroutine;
		/// <summary>
		/// With clearAll, every enabled step on the current path is rebuilt. Otherwise commands up
		/// to curStep's end are kept and only newSteps are added. Timings are recalculated before
		/// population, so new commands get their absolute times. The coroutine is returned without
		/// being run.
		/// </summary>
		private BaseCoroutine PrepareTimelineForEnabledSteps(IEnumerable<DorleniaStep> newSteps = null, bool clearAll = true)
		{
			if (prepareBranchCoroutine != null)
				prepareBranchCoroutine.Stop();
			prepareBranchCoroutine = new SerialCoroutine();

			prepareBranchCoroutine.AddChildCoroutine(new DelegateThread(() =>
			{
				if (clearAll)
					commandTimelines.Clear();
				else
					CleanTimelineAfter(curStep);
			}, 0));
			prepareBranchCoroutine.AddChildCoroutine(new DelegateCoroutine(anim.RecalculateTimings, 0));

			if (newSteps != null && newSteps.Any())
			{
				foreach (DorleniaStep step in newSteps)
				{
					PopulateTimelinesThread populateTimelines = new PopulateTimelinesThread(commandTimelines, anim, step);
					populateTimelines.SetWeight(1);
					prepareBranchCoroutine.AddChildCoroutine(populateTimelines);
				}
			}
			else
			{
				foreach (DorleniaStep step in anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
				{
					if (step.enabled)
					{
						PopulateTimelinesThread populateTimelines = new PopulateTimelinesThread(commandTimelines, anim, step);
						populateTimelines.SetWeight(1);
						prepareBranchCoroutine.AddChildCoroutine(populateTimelines);
					}
				}
			}
			
			AdjustSetMaterialTimelinesCoroutine adjustSetMaterialCommands = new AdjustSetMaterialTimelinesCoroutine(commandTimelines, anim);
			adjustSetMaterialCommands.SetWeight(10);
			prepareBranchCoroutine.AddChildCoroutine(adjustSetMaterialCommands);

			AdjustHighlightTimelinesThread adjustHighlights = new AdjustHighlightTimelinesThread(commandTimelines);
			adjustHighlights.SetWeight(30);
			prepareBranchCoroutine.AddChildCoroutine(adjustHighlights);

			prepareBranchCoroutine.AddChildCoroutine(new DelegateCoroutine(PrepareTimelines, 0));
			
			prepareBranchCoroutine.successEvent += () => {
				Debug.Log("PrepareTimelineForEnabledSteps SUCCESS");
			};
			prepareBranchCoroutine.failureEvent += (errorCode, errorMsg) =>
			{
				Debug.Log($"PrepareTimelineForEnabledSteps FAIL {errorCode}, {errorMsg}");
			};
			prepareBranchCoroutine.endEvent += () => 
			{
				prepareBranchCoroutine = null;
			};
			
			return prepareBranchCoroutine;
		}
		/// <summary>
		/// A destination already in the current flow only moves the clock, while playing or for 2D,
		/// without a rebuild. Otherwise the flow is cut after curStep and the destination's main
		/// path is appended until a step already enabled is reached. Flow base, A, B (current), C
		/// with a branch to D and its main path D, E becomes base, A, B, D, E.
		/// </summary>
		private BaseCoroutine PrepareNewBranch(int destinationStepUid)
		{
			Debug.Log($"START PrepareNewBranch(uid) {destinationStepUid}");
			if (destinationStepUid == DorleniaStep.NO_NEXT_STEP)
				return null;
			
			DorleniaStep destStep = anim.GetStepByUid(destinationStepUid);
			if (destStep == null)
			{
				Debug.LogWarning($"step uid {destinationStepUid} not found in procedure {anim.name}");
				return null;
			}

			if (anim.currentFlow.Any(s => s.uid == destinationStepUid))
			{
				// only visited steps, avoid rebuild timeline, and go to the step anyway
				if (isPlaying || anim.procedureType == ProcedureType.PROC_2D)
				{
					GoToTime(destStep.absoluteStartTime, true, 0.0f, false);
					AdjustLoopTime();
				}
				return null;
			}

			destStep.prevExecutedStep = curStep;

			// DISABLING AND REMOVING STEPS FROM CURRENTFLOW
			foreach (DorleniaStep s in anim.steps)
				s.enabled = false;

			// add back the steps from base step

			List<DorleniaStep> resultList = new List<DorleniaStep>();

			foreach (DorleniaStep step in anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
			{
				// adding the current step, but not the successive steps
				step.enabled = true;
				resultList.Add(step);
				
				// current step
				if (step.uid == curStep.uid)
					break;
			}

			List<DorleniaStep> newList = new List<DorleniaStep>();

			DorleniaStep prevStep = destStep;
			//step to add back to current flow
			foreach (DorleniaStep step in anim.MainPathVisit(destStep.uid))
			{
				// if step was visited previously, stop
				if (step.enabled)
					break;

				step.enabled = true;
				//parent of step is prevStep in current flow
				if (step.uid != destStep.uid)
				{
					step.prevExecutedStep = prevStep;
				}
				prevStep = step;
				newList.Add(step);
				resultList.Add(step);
			}
			anim.currentFlow = resultList;

			// BUILD COMMAND TIMELINE AGAIN

			if (newList.Any())
			{
				BaseCoroutine coroutine = PrepareTimelineForEnabledSteps(newList, false); 
				// Only 2D jumps to the destination here. In 3D, Update has already moved the clock
				// to the branch end.
				if (anim.procedureType == ProcedureType.PROC_2D)
				{
					coroutine.successEvent += () =>
					{
						GoToTime(destStep.absoluteStartTime, true, 0.0f, false);
						AdjustLoopTime();
					};
				}
				return coroutine;
			}
			else
			{
				Debug.LogError($"unexpected error in PrepareNewBranch({destinationStepUid}, in {anim.name})");
				if (anim.procedureType == ProcedureType.PROC_2D)
				{
					GoToTime(destStep.absoluteStartTime, true, 0.0f, false);
					AdjustLoopTime();
				}
				return null;
			}
		}
		/// <summary>
		/// Walks prevStep links back from the destination and fails with null unless they reach a
		/// base step. It then appends the destination's main path, links prevExecutedStep in list
		/// order and rebuilds all timelines. With E whose chain is D, B, base, the flow becomes
		/// base, B, D, E and E's main successors.
		/// </summary>
		private BaseCoroutine RebuildTimelineToReachStep(DorleniaStep destStep)
		{
			Debug.Log($"START RebuildTimelineToReachStep(step) {destStep.uid}");
			foreach (DorleniaStep s in anim.steps)
				s.enabled = false;

			List<DorleniaStep> endList = new List<DorleniaStep>();
			DorleniaStep step;
			for (step = destStep.prevStep; step != null; step = step.prevStep)
			{
				if (step.enabled)
					break;
				step.enabled = true;
				endList.Add(step);
			}
			endList.Reverse();
			//if main branch didn't lead to basestep
			if(!endList.Any() || !endList[0].isBaseStep)
			{
				Debug.LogWarning($"basestep not reached building step uid {destStep.uid} backtrack");
				return null;
			}

			// add back the remaining steps
			foreach (DorleniaStep s in anim.MainPathVisit(destStep.uid))
			{
				// if step was visited previously, stop
				if (s.enabled)
					break;

				s.enabled = true;
				endList.Add(s);
			}

			DorleniaStep prevStep = null;
			// Rebuild currentFlow
			foreach (DorleniaStep s in endList)
			{
				s.prevExecutedStep = prevStep;
				prevStep = s;
			}
			anim.currentFlow = endList;
			
			return PrepareTimelineForEnabledSteps();
		}
		#endregion
		/// <summary>
		/// Reads curStep, not the argument, which works because every caller sets curStep before
		/// raising the event.
		/// </summary>
		private void OnStepChangeEvent(int stepUid)
		{
			anim.objectSystem.SetCamera(curStep.camera, curStep.isBaseStep, isCameraLocked, true);
		}
		/// <summary>
		/// Unlocking leaves the camera where it is.
		/// </summary>
		private void OnCameraLockChanged(bool locked)
		{
			if (locked)
				anim.objectSystem.SetCamera(curStep.camera, false, locked, false);
		}

		#region DEBUG
		[Header("DEBUG")]
		public bool enableDebugFluidTime = false;
		public bool enableConditionalBreakpointPlaceholder = false;
		public string debugModelGuid = "";
		public string debugMeshId = "";
		public string debugCommandName = "";

		public string PrettyFormatTimeline<T>(string modelGuid, string meshId) where T : BaseCommand
		{
			return PrettyFormatTimeline(modelGuid, meshId, typeof(T).Name);
		}

		/// <summary>
		/// An empty or null parameter matches any value.
		/// </summary>
		private bool TimelineMatchParameters(CommandTimeline timeline, string modelGuid, string meshId, string commandType)
		{
			if (string.IsNullOrEmpty(modelGuid) || (timeline.objectID.modelGuid == modelGuid))
			{
				if (string.IsNullOrEmpty(meshId) || (timeline.objectID.meshId == meshId))
				{
					return string.IsNullOrEmpty(commandType) || (timeline.commandType == commandType);
				}
			}
			return false;
		}

		public string PrettyFormatTimeline(string modelGuid, string meshId, string commandType)
		{
			StringBuilder builder = new StringBuilder();
			List<CommandTimeline> matchingTimelines = commandTimelines.FindAll(x => TimelineMatchParameters(x, modelGuid, meshId, commandType));
			if (matchingTimelines.Any())
			{
				foreach (CommandTimeline timeline in matchingTimelines)
				{
					AppendTimelineToStringBuilder(builder, timeline);
				}
			}
			else
				return "No matching command in the timeline";
			return builder.ToString();
		}

		private void AppendTimelineToStringBuilder(StringBuilder builder, CommandTimeline timeline)
		{
			builder.AppendFormat("TIMELINE: " + timeline.commandType + ", " + timeline.objectID.PrettyFormatString());
			builder.AppendLine();

			foreach (BaseCommand c in timeline.commands)
			{
				builder.Append(c.PrettyFormatString());
				builder.AppendLine();
			}
		}

		/// <summary>
		/// Takes one status object, not the array that SetCurrentInteractionsStatus takes. An
		/// unknown uid is ignored.
		/// </summary>
		public void UpdateInteractiveCommand(int uid, string payload)
		{
			var command = anim.GetCommandByUid(uid) as InteractiveCommand;
			if (command != null)
			{
				var status = JsonUtility.FromJson<InteractiveCommand.OptionalStatus>(payload);
				command.SetStatus(status);
            }
		}
		#endregion

		#region TIMELINES
		/// <summary>
		/// Commands for one object and one command type. baseStepOnly stays true until a command
		/// from a non-base step is added.
		/// </summary>
		internal class CommandTimeline
		{
			public string commandType;
			public ObjectID objectID = new ObjectID();
			public List<BaseCommand> commands = new List<BaseCommand>();
			public bool baseStepOnly = true;

			/// <summary>
			/// Taken from the first command. It orders timelines of the same mesh and submesh, and
			/// so decides which command type GoToTime applies first.
			/// </summary>
			public int commandPriority
			{
				get
				{
					if (commands.Count > 0)
						return commands[0].TimelinePriority();
					return BaseCommand.DEFAULT_PRIORITY;
				}
			}

			/// <summary>
			/// Sorts by start time, then instant commands before ones with duration, then the
			/// secondary field, then end time. The Move and SetMaterial gap filling depends on this
			/// order.
			/// </summary>
			public void Init(AnimationEngine engine)
			{
				commands = commands.OrderBy(x => x.absoluteStartTime)
					.ThenBy(x => x.absoluteEndTime == x.absoluteStartTime ? 0 : 1)
					.ThenBy(x => x.SecondarySortField())
					.ThenBy(x => x.absoluteEndTime)
					.ToList();

				if (commandType == typeof(MoveCommand).Name)
					engine.AdjustMoveCommandTimeline(this);
				if (commandType == typeof(SetMaterialCommand).Name)
					engine.AdjustSetMaterialCommandTimeline(this);
			}
		}

		/// <summary>
		/// Fills the engine's shared list in place. With a step it processes only that step,
		/// otherwise every enabled step on the current path.
		/// </summary>
		private class PopulateTimelinesThread : BaseThread, CoroutineProvider<List<CommandTimeline>>, CoroutineInterface, ContentProvider<List<CommandTimeline>>
		{
			private int curProgress;
			private int progressStepNumber = 1;
			private List<CommandTimeline> commandTimelines;
			private DorleniaAnimation anim;
			private readonly DorleniaStep step;

			public PopulateTimelinesThread(List<CommandTimeline> commandTimelines, DorleniaAnimation anim, DorleniaStep step = null)
			{
				this.commandTimelines = commandTimelines;
				this.anim = anim;
				this.step = step;
			}

			protected override float GetProgress()
			{
				if (curProgress > 0)
					return (float)curProgress / progressStepNumber;
				return base.GetProgress();
			}

			public List<CommandTimeline> GetContent()
			{
				return commandTimelines;
			}

			public void FreeContent()
			{
				commandTimelines = null;
			}

			/// <summary>
			/// Finds the timeline by same object and type, or creates one. For child commands a
			/// match with the same start and end is skipped. The command's objectID is replaced
			/// with the timeline's, so all its commands share one resolved instance.
			/// </summary>
			private CommandTimeline AddCommandToTimeline(BaseCommand command, DorleniaStep step, bool avoidDuplication = false)
			{
				string type = command.GetType().Name;
				CommandTimeline timeline = commandTimelines.Find(x => ObjectID.IsSameObjectAs(x.objectID, command.objectID) && x.commandType == type);
				if (timeline == null)
				{
					timeline = new CommandTimeline();
					timeline.objectID.modelGuid = command.objectID?.modelGuid;
					timeline.objectID.meshId = command.objectID?.meshId;
					timeline.objectID.submeshId = command.objectID != null ? command.objectID.submeshId : 0;
					timeline.objectID.Init(anim);
					timeline.commandType = type;
					commandTimelines.Add(timeline);
				}
				else if (avoidDuplication && timeline.commands.Exists(x => x.absoluteStartTime == command.absoluteStartTime && x.absoluteEndTime == command.absoluteEndTime))
				{
					return timeline;
				}

				command.objectID = timeline.objectID;
				command.RecalculateTimings();
				timeline.commands.Add(command);
				anim.AddCommandInDictionary(command);
				if (!step.isBaseStep)
					timeline.baseStepOnly = false;
				return timeline;
			}

			/// <summary>
			/// movingObjects is rebuilt from scratch. Removable commands are skipped but still
			/// counted for progress. Each model object with a game object is listed once.
			/// </summary>
			private void ProcessSingleStep(DorleniaStep step)
			{
				step.movingObjects.Clear();
				foreach (BaseCommand command in step.commands)
				{
					curProgress++;
					if (command.RemoveableCommand())
						continue;

					CommandTimeline timeline = AddCommandToTimeline(command, step, false);
					BaseCommand childCommand = command.ExtractChildCommand();
					if (childCommand != null)
					{
						childCommand.Init(step);
						AddCommandToTimeline(childCommand, step, true);
					}
					if (timeline.objectID?.gameObject != null && timeline.objectID.objectType == ObjectType.Model && !step.movingObjects.Exists(x => ObjectID.IsSameObjectAs(x, timeline.objectID)))
						step.movingObjects.Add(timeline.objectID);
				}
			}

			/// <summary>
			/// Counts commands first so progress runs from 0 to 1.
			/// </summary>
			protected override void ThreadFunction()
			{
				progressStepNumber = 0;
				if (step != null)
				{
					progressStepNumber += step.commands.Count;
				}
				else
				{
					foreach (DorleniaStep s in anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
						progressStepNumber += s.commands.Count;
				}
				if (verbose)
					Debug.Log("num timelines = " + commandTimelines.Count);

				curProgress = 0;
				if (step != null)
				{
					ProcessSingleStep(step);
				}
				else
				{
					foreach (DorleniaStep s in anim.CurrentPathVisit(DorleniaAnimation.BASESTEP_UID))
					{
						if (s.enabled)
							ProcessSingleStep(s);
					}
				}
				anim.AdjustUsedLists();
				List<CommandTimeline> sorted = commandTimelines.OrderBy(x => x.objectID.meshIdInt)
					.ThenBy(x => x.objectID.submeshId)
					.ThenBy(x => x.commandPriority)
					.ToList();
				// Contents are replaced rather than the list reassigned, because the engine and
				// later stages hold the same list reference.
				commandTimelines.Clear();
				commandTimelines.AddRange(sorted);
			}
		}
		#endregion
	}
}
