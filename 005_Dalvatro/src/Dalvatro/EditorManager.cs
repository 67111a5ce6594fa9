/*
 * Edits the steps and commands of the procedure loaded in ProcedureManager and rebuilds the engine
 * and editor views after each change. Step 0 is reserved: selection, moves and new steps only use
 * indices from 1, and the step at index 0 only holds a link to the first real step. Each edit sets
 * the procedure dirty flag and changes the step list or a step's commands. It then relinks
 * nextStepUid and branch destinations so the chain stays consistent. UpdateUIAndEngine then
 * re-initialises the animation, the step list UI and the engine, and reselects a step once the
 * engine reports ready. Connection loss while editing opens a popup that can send the user home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvatro;
using FrameS;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.UI;


namespace Dalvatro
{
	/// <summary>
	/// This class manages most of the editor
	/// including : - step editing
	///             - cell list and inspector visibility
	/// </summary>
	public class EditorManager : SingleAccessPoint<EditorManager>
	{
		/// <summary>
		/// UI side this manager drives for views, the inspector, the step list and the draft label;
		/// it must be assigned before any edit runs.
		/// </summary>
		public EditorManagerUI editorManagerUi;

		void Start()
		{

			// Setup waits for the engine's onReady, because selecting a step needs the engine and
			// the animation's steps to exist.
			if (ProcedureManager.instanceIsValid)
				ProcedureManager.instance.engine.onReady += OnEngineReady;
			else
				Debug.LogError("EditorManager initialization failure: ProcedureManager.instance not valid");
		}

		void OnEngineReady()
		{
			SelectFirstStep();
			editorManagerUi.UpdateStepsList();
			// Removes itself so the first-step selection runs only once, not on every later engine
			// re-init.
			ProcedureManager.instance.engine.onReady -= OnEngineReady;

			// Connection changes are only handled after the engine is ready, so the
			// lost-connection popup cannot appear before the editor has loaded.
			ConnectionManager.onConnectionChange += OnConnectionChange;

		}

		void OnDestroy()
		{
			ConnectionManager.onConnectionChange -= OnConnectionChange;
		}

		private void SelectFirstStep()
		{
			// A count of 1 means only the reserved step 0 exists, so nothing is selected.
			// Otherwise steps[1] is the first editable step.
			if (ProcedureManager.instance.anim.steps.Count > 1)
			{
				SelectStep(ProcedureManager.instance.anim.steps[1], false);
			}
			// Removes this method in case DeleteStep registered it on onReady, so it runs only
			// once after that re-init.
			ProcedureManager.instance.engine.onReady -= SelectFirstStep;
		}

		private void OnConnectionChange()
		{
			// Offline opens an alert whose OK asks to quit editing. Going back online closes the
			// main popup.
			if (LazyCreateSingleton<UserManager>.instance.offlineMode == true)
			{

				PopupManager.mainPopup.okAction += ConfirmQuitEditing;
				PopupManager.mainPopup.Open("CONNECTION_LOST_DURING_EDIT", PopupManager.PopupType.alert);

			}
			else
			{
				PopupManager.mainPopup.Close();
			}
		}

		void ConfirmQuitEditing()
		{
			// With unsaved changes a waiting popup stays open, and its delete action leads home.
			// With no changes the editor goes home at once.
			if (LazyCreateSingleton<StatusHolder>.instance.procedureDirty == true)
			{
				PopupManager.mainPopup.deleteAction += Dalvatro_AppSettings.instance.GotoHome;
				PopupManager.mainPopup.Open("WAIT_CONNECTION_DURING_EDIT", PopupManager.PopupType.waiting, false, true);
			}
			else
				Dalvatro_AppSettings.instance.GotoHome();
		}


		/// <summary>
		/// A step at index 0 is refused with a logged error. Otherwise the engine jumps to the
		/// start of the step, and the UI then sets the layout, opens the inspector, refreshes the
		/// cell and updates procedure data. It scrolls the list only when jumpToStep is true.
		/// </summary>
		public void SelectStep(DorleniaStep step, bool jumpToStep = true)
		{
			if (step?.index == 0) { Debug.LogError($"invalid step [{step?.index}] uid={step?.uid} {step?.name}"); return; } /// should never happen!

			/// this is the actual step selector
			ProcedureManager.instance.engine.ImmediateApplyStepStart(step.uid);

			editorManagerUi.SetView(step);
			editorManagerUi.ShowInspector(true, step);
			editorManagerUi.RefreshActiveCellView();
			editorManagerUi.UpdateProcData();
			if (jumpToStep) editorManagerUi.ScrollToShowStep(step);

		}

		public void RenameStep(DorleniaStep step, string newName)
		{
			// Only the name and the active cell change here, so the engine is not re-initialised.
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
			step.name = newName;
			// change name on inspector
			editorManagerUi.RefreshActiveCellView();
		}

		public void AddStep(DorleniaStep addAfterThisStep = null)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
			// With no anchor step the new step is appended. When that makes the list [0, new],
			// step 0 is linked to it so the chain has a start.
			DorleniaStep newStep = ProcedureManager.instance.anim.CreateStep();

			/// Add new step
			if (addAfterThisStep == null)
			{
				newStep.Init(1, ProcedureManager.instance.anim);
				ProcedureManager.instance.anim.steps.Add(newStep);
				if (ProcedureManager.instance.anim.steps.Count() == 2)
					ProcedureManager.instance.anim.steps[0].nextStepUid = newStep.uid;
			}
			else
			{
				// The new step is placed right after the anchor. A plain anchor gets the new step
				// spliced into its chain, e.g. A→C becomes A→new→C. An anchor with branch commands
				// keeps its branch targets, and the new step starts unlinked.
				newStep.Init(addAfterThisStep.index + 1, ProcedureManager.instance.anim);
				ProcedureManager.instance.anim.steps.Insert(addAfterThisStep.index + 1, newStep);
				if (!addAfterThisStep.commands.OfType<BranchCommand>().Any())
				{
					newStep.nextStepUid = addAfterThisStep.nextStepUid;
					addAfterThisStep.nextStepUid = newStep.uid;
				}
			}

			UpdateUIAndEngine(true, newStep);
		}

		public void DeleteStep(DorleniaStep stepToDelete)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
			// Removing the last real step leaves only step 0, so an empty step is added and
			// SelectFirstStep is registered to select it once the engine is ready.
			ProcedureManager.instance.anim.steps.Remove(stepToDelete);

			/// If it was the last step, add a new empty one
			if (ProcedureManager.instance.anim.steps.Count == 1)
			{
				AddStep();
				ProcedureManager.instance.engine.onReady += SelectFirstStep;
				return;
			}

			// Selects the step at the deleted step's index minus one, floored at 1. Deleting index
			// 3 selects steps[2]. Deleting index 1 selects the step that now sits at index 1.
			int indexStep = stepToDelete.index <= 1 ? 1 : stepToDelete.index - 1;
			DorleniaStep stepToSelect = ProcedureManager.instance.anim.steps[indexStep];

			// Remap the nextStepUid
			foreach (DorleniaStep step in ProcedureManager.instance.anim.steps)
			{
				// Steps with branch commands have their branch destinations rewritten and skip the
				// nextStepUid check. Plain steps are relinked through nextStepUid.
				IEnumerable<BranchCommand> branchCommands = step.commands.OfType<BranchCommand>();
				if (branchCommands.Any())
				{
					foreach (var cmd in branchCommands)
					{
						if (cmd.destinationStep == stepToDelete.uid)
						{
							// Whatever pointed at the deleted step now points at its successor, so
							// A→B→C with B deleted becomes A→C. If the deleted step branched it
							// had no single successor, so the link becomes NO_NEXT_STEP.
							if (stepToDelete.commands.OfType<BranchCommand>().Any())
								cmd.destinationStep = DorleniaStep.NO_NEXT_STEP;
							else
								cmd.destinationStep = stepToDelete.nextStepUid;
						}
					}
					continue;
				}
				if (step.nextStepUid == stepToDelete.uid)
				{
					if (stepToDelete.commands.OfType<BranchCommand>().Any())
						step.nextStepUid = DorleniaStep.NO_NEXT_STEP;
					else
						step.nextStepUid = stepToDelete.nextStepUid;
				}
			}
			UpdateUIAndEngine(true, stepToSelect);
		}

		public void MoveStep(DorleniaStep stepToMove, int newIndex)
		{
			// Have to set dirty because a response coming from server
			// re-initialize the list and selection with the old data
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;

			// The list is reordered first, because HandleNewNeighbours reads the new neighbours
			// from the list positions around newIndex.
			ProcedureManager.instance.anim.steps.Remove(stepToMove);
			ProcedureManager.instance.anim.steps.Insert(newIndex, stepToMove);

			bool hasBranches = stepToMove.commands.OfType<BranchCommand>().Any();

			// The old neighbours are closed up before the step is linked at its new place. If the
			// order were swapped, steps that now point at the moved step would be relinked away
			// from it.
			HandleOldNeighbours(stepToMove, hasBranches);
			HandleNewNeighbours(stepToMove, newIndex, hasBranches);

			UpdateUIAndEngine(true, stepToMove);
		}

		public void MoveStepUp(DorleniaStep step)
		{
			// Index 1 is the first movable position, since step 0 is reserved.
			if (step.index <= 1)
				return;

			MoveStep(step, step.index - 1);
		}

		public void MoveStepDown(DorleniaStep step)
		{
			// With 4 steps (indices 0 to 3), a step at index 3 is already last and stays put.
			if (step.index >= ProcedureManager.instance.anim.steps.Count - 1)
				return;
			MoveStep(step, step.index + 1);
		}

		public void MoveStepToIndex(DorleniaStep step, int index)
		{
			/// Sanity check for index
			if (index > 0 && index < ProcedureManager.instance.anim.steps.Count)
				MoveStep(step, index);
			else
				Debug.LogError($"Cannot move step form position {step.index} to {index}. Index is invalid");
		}

		/// <summary>
		/// The command is removed from the step's list only. Other commands that refer to it are
		/// left unchanged. The engine is refreshed only when needUpdate is true, so callers that
		/// make more changes can refresh once at the end.
		/// </summary>
		public void DeleteCommand(DorleniaStep step, BaseCommand command, bool needUpdate = false)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
			step.commands.Remove(command);
			if (needUpdate) UpdateUIAndEngine();
		}

		public void EditMessageCommand(DorleniaStep step, string message)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;

			// Check if Show2DMessageCommand exist
			BaseCommand baseCmd = step.commands.Find(x => x.GetType() == typeof(Show2DMessageCommand));
			if (baseCmd != null)
			{
				Show2DMessageCommand msgCmd = baseCmd as Show2DMessageCommand;
				// Delete command
				if (string.IsNullOrEmpty(message))
				{
					DeleteCommand(step, msgCmd);
				}
				// Update
				else
				{
					if (msgCmd.message == message) return;
					msgCmd.message = message;
				}
			}
			// Create new command
			else
			{
				if (string.IsNullOrEmpty(message)) return;

				// A new message spans startTime 0 to endTime 1.
				AddNewCommandToStep(step, new Show2DMessageCommand()
				{
					message = message,
					startTime = 0.0f,
					endTime = 1.0f,
				});
			}

			// Text edits refresh only the active cell, and the engine is re-initialised without
			// its popup.
			UpdateUIAndEngine(false, null, false);
		}

		public void EditMessageAlignCommand(DorleniaStep step, Show2DMessageCommand.VerticalAlign verticalAlign, Show2DMessageCommand.HorizontalAlign horizontalAlign)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;

			BaseCommand baseCmd = step.commands.Find(x => x.GetType() == typeof(Show2DMessageCommand));
			if (baseCmd != null)
			{
				(baseCmd as Show2DMessageCommand).verticalPos = verticalAlign;
				(baseCmd as Show2DMessageCommand).horizontalAlign = horizontalAlign;
			}
			UpdateUIAndEngine();
		}

		public void EditMultimediaCommand(DorleniaStep step, MultimediaType type, string fileName)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;

			// Check if Show2DCommand exist
			BaseCommand baseCmd = step.commands.FirstOrDefault(x => x.GetType() == typeof(Show2DVideoCommand) || x.GetType() == typeof(Show2DImageCommand));
			Show2DVideoCommand vidCmd = baseCmd as Show2DVideoCommand;
			Show2DImageCommand imgCmd = baseCmd as Show2DImageCommand;

			// An empty name is logged and the method returns before any command changes.
			if (string.IsNullOrEmpty(fileName))
			{
				Debug.LogError("Media file name is Null or Empty!");
				return;
			}

			bool needToAdd = false;
			if (vidCmd != null)
			{
				if (type == MultimediaType.VIDEO)
				{
					vidCmd.video = fileName;
				}
				else
				{
					DeleteCommand(step, vidCmd);
					needToAdd = true;
				}
			}
			else if (imgCmd != null)
			{
				if (type == MultimediaType.IMAGE)
				{
					imgCmd.image = fileName;
				}
				else
				{
					DeleteCommand(step, imgCmd);
					needToAdd = true;
				}
			}
			else
			{
				// BaseObjectCmd doesn't exist
				//Create a new one
				needToAdd = true;
			}

			if (needToAdd)
			{
				if (type == MultimediaType.VIDEO)
					AddNewCommandToStep(step, new Show2DVideoCommand()
					{
						video = fileName,
						startTime = 0.0f,
						endTime = 1.0f,
					});
				else if (type == MultimediaType.IMAGE)
					AddNewCommandToStep(step, new Show2DImageCommand()
					{
						image = fileName,
						startTime = 0.0f,
						endTime = 1.0f,
					});
				else
					Debug.LogWarning("Unsupported file type");
			}

			UpdateUIAndEngine();
		}

		public void SetDraftProcedureText()
		{
			editorManagerUi.UpdateProcDraftText();
		}

		public void AddButtonCommand(DorleniaStep step, out Button2DCommand buttonCommand, out CheckActionSetBranchCommand branchCommand)
		{
			LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;

			// The step's flow now depends on the branch, so its direct next link is cleared.
			step.nextStepUid = DorleniaStep.NO_NEXT_STEP;

			/// Action
			buttonCommand = new Button2DCommand()
			{
				startTime = 0.0f,
				endTime = 1.0f,
				executionMode = InteractiveCommand.ExecutionMode.OPTIONAL,
				isConfirmation = true
			};
			buttonCommand.Init(step);
			AddNewCommandToStep(step, buttonCommand);

			// The button also needs a scene object, which the animation's object system creates
			// from the command.
			step.animation.objectSystem.CreateSceneObject(buttonCommand);

			/// Branch
			branchCommand = new CheckActionSetBranchCommand()
			{
				startTime = 1.0f,
				endTime = 1.1f,
			};
			// The branch starts at 1.0, after the button's 0 to 1 window. It lists the button's
			// uid as an action to check, so pressing the button decides the branch.
			branchCommand.actionDoneUids.Add(new CheckActionSetBranchCommand.ActionWithPriority { uid = buttonCommand.uid });
			branchCommand.Init(step);
			// This is mandatory in order to avoid CheckAction branch error.
			AddNewCommandToStep(step, branchCommand);

			/// recalc
			step.RecalculateConditions();

			IEnumerable<BranchCommand> branchCommands = step.commands.OfType<BranchCommand>();
			// Temporary set as main branch (It must be the end of the step execution
			if (branchCommands.Count() == 1 && branchCommands.FirstOrDefault() == branchCommand)
				branchCommand.SetAsMainBranch();

			step.animation.RecalculateReachability();
		}

		private void AddNewCommandToStep(DorleniaStep step, BaseCommand command)
		{
			// Every command added by this manager gets its uid from the animation here, before it
			// enters the step's list.
			command.uid = step.animation.GetNextCommandGuid();
			step.commands.Add(command);
		}

		/**
		 * To update UI and AnimationEngine
		 * Delegating view
		 * 1D List/Row/Cell
		 * Inspector commands
		 * Animation 
		 */
		private void UpdateUIAndEngine(bool stepListChanged = false, DorleniaStep stepToSelect = null, bool showPopup = true)
		{
			// With no explicit step the engine's current step is reselected. A step no longer in
			// the list, such as a deleted one, is not reselected.
			var currentSelectedStep = stepToSelect ?? ProcedureManager.instance.engine.curStep;

			// Note: to preview, you have to reinit all animation
			if (currentSelectedStep != null)
			{
				ProcedureManager.instance.objectSystem.Hide2DElements();
				if (ProcedureManager.instance.anim.steps.Contains(currentSelectedStep))
				{
					// The handler is declared before it is assigned so the delegate can
					// unsubscribe itself, which makes the selection run only on the next onReady.
					VoidEvent selectOnReady = null;
					selectOnReady = delegate ()
					{
						SelectStep(currentSelectedStep);
						ProcedureManager.instance.engine.onReady -= selectOnReady;
					};
					ProcedureManager.instance.engine.onReady += selectOnReady;
				}

			}
			// The animation is re-initialised before the list UI and the engine, and the engine's
			// Init comes last, once the handler is already subscribed.
			ProcedureManager.instance.anim.Init(ProcedureManager.instance.objectSystem);

			if (stepListChanged)
				editorManagerUi.UpdateStepsList(currentSelectedStep);
			else
				editorManagerUi.RefreshActiveCellView();

			ProcedureManager.instance.engine.Init(ProcedureManager.instance.anim, showPopup);
		}

		private void HandleOldNeighbours(DorleniaStep stepToMove, bool hasBranches)
		{
			// Get all the distinct Steps that point to the step to be moved
			IEnumerable<DorleniaStep> distinctSteps = ProcedureManager.instance.anim.steps.Where(step => step.nextStepUid == stepToMove.uid &&
																														!step.commands.OfType<BranchCommand>().Any());

			DorleniaStep branchStep = null;
			// A moved step with branches has no single successor, so steps that pointed at it
			// become NO_NEXT_STEP. Otherwise they skip ahead to its old successor.
			if (!hasBranches)
				branchStep = stepToMove.animation.GetStepByUid(stepToMove.nextStepUid);

			foreach (DorleniaStep step in distinctSteps)
			{
				if (branchStep == null)
				{
					step.nextStepUid = DorleniaStep.NO_NEXT_STEP;
				}
				else
				{
					step.nextStepUid = branchStep.uid;
					branchStep.prevStep = step;
				}
			}
		}

		private void HandleNewNeighbours(DorleniaStep stepToMove, int newIndex, bool hasBranches)
		{
			DorleniaStep leftStep = null;
			// The step is moved to the top. leftStep should be the steps[0]
			if (newIndex - 1 == 0)
			{
				leftStep = ProcedureManager.instance.anim.steps[0];
			}
			// The step is moved in another position than the top. leftStep should be the previous step of moved one
			else if (newIndex - 1 > 0)
			{
				leftStep = ProcedureManager.instance.anim.steps[newIndex - 1];
				// the previous step shouldn't have branching, otherwise is a problem
				if (leftStep != null && leftStep.commands.OfType<BranchCommand>().Any())
					leftStep = null;
			}
			DorleniaStep rightStep = null;

			// the step to move is not at the end of the list and shouldn't have branches
			if (newIndex + 1 < ProcedureManager.instance.anim.steps.Count() && !hasBranches)
			{
				rightStep = ProcedureManager.instance.anim.steps[newIndex + 1];
			}
			// The moved step's links are reset, then rebuilt from the neighbours found above.
			stepToMove.prevStep = null;
			stepToMove.nextStepUid = DorleniaStep.NO_NEXT_STEP;


			// Updating data
			if (leftStep == null)
			{
				// With no usable left neighbour, the moved step only points forward to the right
				// step, if there is one.
				if (rightStep != null)
				{
					stepToMove.nextStepUid = rightStep.uid;
				}
			} 
			else
			{
				// Add to end
				if (rightStep == null)
				{
					stepToMove.prevStep = leftStep;
					leftStep.nextStepUid = stepToMove.uid;
				}
				// Middle Order
				else if (leftStep.nextStepUid == rightStep.uid)
				{
					stepToMove.prevStep = leftStep;
					stepToMove.nextStepUid = rightStep.uid;
					leftStep.nextStepUid = stepToMove.uid;
					rightStep.prevStep = stepToMove;
				}
			}
		}
    }
}
