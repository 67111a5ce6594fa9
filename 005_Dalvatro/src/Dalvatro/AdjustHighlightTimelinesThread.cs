/*
 * Copies highlight commands from a model's timeline onto the existing highlight timelines of its
 * child meshes. ThreadFunction walks the shared timeline list and drops timelines whose object is
 * gone. For each model timeline it queues copies of its applyToChildrens commands in
 * commandsToAdd. CompletedWithSuccess then initialises those copies and inserts them into the
 * child timelines, so it depends on the queue that ThreadFunction filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;
using static Dalvatro.AnimationEngine;

namespace Dalvatro
{
	/// <summary>
	/// Holds one queued copy, the child timeline it will join, and the command it was copied from,
	/// whose step later initialises the copy.
	/// </summary>
	class CommandToAddToTimeline
	{
		public CommandTimeline childTimeline;
		public BaseCommand command, parentCommand;
		public CommandToAddToTimeline(CommandTimeline timeline, BaseCommand command, BaseCommand parentCommand)
		{
			this.childTimeline = timeline;
			this.command = command;
			this.parentCommand = parentCommand;
		}
	}

	class AdjustHighlightTimelinesThread : BaseThread
	{
		/// <summary>
		/// Counts timelines visited, plus one for the final removal pass; GetProgress divides it by
		/// progressStepNumber.
		/// </summary>
		private int curProgress = 0;
		private List<CommandToAddToTimeline> commandsToAdd = new List<CommandToAddToTimeline>();
		private List<CommandTimeline> commandTimelines;
		private static readonly string HIGHLIGHT_COMMAND_NAME = typeof(HighlightCommand).Name;

		/// <summary>
		/// Falls back to the base progress until the first timeline is counted; with 4 timelines
		/// the step count is 5, so after 2 timelines it reports 2/5 = 0.4.
		/// </summary>
		protected override float GetProgress()
		{
			if (curProgress > 0)
			{
				return (float)curProgress / (float)progressStepNumber;
			}
			return base.GetProgress();
		}

		public AdjustHighlightTimelinesThread(List<CommandTimeline> commandTimelines)
		{
			this.commandTimelines = commandTimelines;
		}

		private int progressStepNumber = 1;

		protected override void ThreadFunction()
		{
			progressStepNumber = commandTimelines.Count + 1;
			if (verbose) Debug.Log("num timelines = " + commandTimelines.Count);
			curProgress = 0;
			int processed = 0;

			List<CommandTimeline> timelinesToRemove = new List<CommandTimeline>();
			
			foreach (CommandTimeline parentTimeline in commandTimelines)
			{
				curProgress++;
				if (parentTimeline.commandType != HIGHLIGHT_COMMAND_NAME) continue;
				// Timelines whose object no longer exists are only collected here and removed
				// after the loop, because removing from a List while enumerating it with foreach
				// throws.
				if (parentTimeline.objectID.gameObject == null)
				{
					timelinesToRemove.Add(parentTimeline);
					continue;
				}
				if (parentTimeline.objectID.objectType != ObjectType.Model) continue;
				processed++;
				// Children are looked for from the parent's mesh index plus one up to
				// maxChildIndex inclusive; meshIdInt 3 with maxChildIndex 6 searches indices 4, 5
				// and 6.
				int lowChIndex = parentTimeline.objectID.meshIdInt + 1;
				int uppChIndex = parentTimeline.objectID.maxChildIndex;
				if (verbose) Debug.Log("processing timeline [" + curProgress.ToString() + "] " + processed.ToString() + " from " + lowChIndex.ToString() + " to " + uppChIndex.ToString());
				for (int id = lowChIndex; id <= uppChIndex; id++)
				{
					// Linear search for a highlight timeline of the same model at this index; only
					// child timelines that already exist receive copies, and none are created
					// here.
					CommandTimeline childTimeline = commandTimelines.FirstOrDefault(x => x.commandType == HIGHLIGHT_COMMAND_NAME && x.objectID.meshIdInt == id && x.objectID.modelGuid == parentTimeline.objectID.modelGuid);
					if (childTimeline != null)
					{
						if (childTimeline == parentTimeline)
						{
							Debug.LogError("timeline combacianti");
						}
						else
						{
							// Only commands flagged applyToChildrens are copied, keeping times,
							// color and keepEnabled while targeting the child's object.
							foreach(BaseCommand b in parentTimeline.commands)
							{
								HighlightCommand cmd = b as HighlightCommand;
								if (cmd.applyToChildrens == false) continue;
								HighlightCommand c = new HighlightCommand();
								c.objectID = childTimeline.objectID;
								c.startTime = cmd.startTime;
								c.endTime = cmd.endTime;
								c.color = cmd.color;
								c.keepEnabled = cmd.keepEnabled;
								commandsToAdd.Add(new CommandToAddToTimeline(childTimeline, c, cmd));
							}
						}
					}
				}
			}
			if (verbose) Debug.Log("total processed timelines " + processed.ToString());

			foreach (CommandTimeline ctr in timelinesToRemove)
			{
				commandTimelines.Remove(ctr);
			}
			curProgress++;
		}

		/// <summary>
		/// Each copy is initialised with its source command's step and its absolute times are
		/// recomputed. It is added only if the child has no command with the same absolute start
		/// and end, so a repeated span is not added twice. A copy from a non-base step marks the
		/// child as no longer base-step-only.
		/// </summary>
		protected override void CompletedWithSuccess()
		{
			foreach (CommandToAddToTimeline toAdd in commandsToAdd)
			{
				toAdd.command.Init(toAdd.parentCommand.step);
				toAdd.command.RecalculateTimings();
				if (!toAdd.childTimeline.commands.Exists(x => x.absoluteStartTime == toAdd.command.absoluteStartTime && x.absoluteEndTime == toAdd.command.absoluteEndTime))
				{
					toAdd.childTimeline.commands.Add(toAdd.command);
					if (!toAdd.command.step.isBaseStep)
					{
						toAdd.childTimeline.baseStepOnly = false;
					}
				}
			}
			
			base.CompletedWithSuccess();
		}
	}
}
