/*
 * Spreads set-material commands from a model's timeline onto its child meshes as a coroutine that
 * yields about every 0.1 s of real time. Unlike the highlight pass, it can create a new timeline
 * for a child mesh that has none. The loop phase collects timelines to remove, new timelines and
 * queued command copies. The final phase removes, inserts the copies, appends new timelines that
 * got commands, and re-sorts by mesh index if any timeline was created. An exception in either
 * phase reports failure and stops, and success is reported only after both phases finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorlenia;
using static Dalvatro.AnimationEngine;

namespace Dalvatro
{
	class AdjustSetMaterialTimelinesCoroutine : BaseCoroutine
	{
		private int curProgress = 0;
		private List<CommandToAddToTimeline> commandsToAdd = new List<CommandToAddToTimeline>();
		private List<CommandTimeline> commandTimelines;
		private DorleniaAnimation anim;
		private static readonly string SET_MATERIAL_COMMAND_NAME = typeof(SetMaterialCommand).Name;

		/// <summary>
		/// Falls back to the base progress until the first timeline is counted, then reports
		/// timelines visited over timeline count plus one.
		/// </summary>
		protected override float GetProgress()
		{
			if (curProgress > 0)
			{
				return (float)curProgress / (float)progressStepNumber;
			}
			return base.GetProgress();
		}

		public AdjustSetMaterialTimelinesCoroutine(List<CommandTimeline> commandTimelines, DorleniaAnimation anim)
		{
			this.commandTimelines = commandTimelines;
			this.anim = anim;
		}

		private int progressStepNumber = 1;

		public override System.Collections.IEnumerator MainCoroutine()
		{
			progressStepNumber = commandTimelines.Count + 1;
			if (verbose) Debug.Log("num timelines = " + commandTimelines.Count);
			curProgress = 0;
			int addedTimelines = 0, processed = 0;
			float lastTime = Time.realtimeSinceStartup;

			List<CommandTimeline> timelinesToRemove = new List<CommandTimeline>();
			List<CommandTimeline> timelinesToAdd = new List<CommandTimeline>();

			foreach (CommandTimeline parentTimeline in commandTimelines)
			{
				try
				{
					curProgress++;
					// Only set-material timelines are handled; others just advance the progress
					// count.
					if (parentTimeline.commandType != SET_MATERIAL_COMMAND_NAME) continue;
					if (parentTimeline.objectID.gameObject == null)
					{
						timelinesToRemove.Add(parentTimeline);
						continue;
					}
					// A timeline whose object lacks a Renderer is marked for removal, but unlike
					// the missing-object case it still goes on to pass its commands to children.
					if (parentTimeline.objectID.gameObject.GetComponent<Renderer>() == null)
					{
						timelinesToRemove.Add(parentTimeline);
					}
					int subm = parentTimeline.objectID.submeshId;
					// A submesh id of -1 is rewritten to 0 both locally and on the parent's
					// objectID, and subm carries that value to any child timeline created below.
					bool isZeroSubmesh = subm == -1 ? true : false;
					if (isZeroSubmesh)
					{
						isZeroSubmesh = false;
						subm = 0;
						parentTimeline.objectID.submeshId = 0;
					}
					if (parentTimeline.objectID.objectType != ObjectType.Model) continue;
					processed++;
					// With meshIdInt 3 and maxChildIndex 6, mesh indices 4, 5 and 6 are visited.
					int lowChIndex = parentTimeline.objectID.meshIdInt + 1;
					if (isZeroSubmesh)
					{
						lowChIndex = lowChIndex - 1;
					}
					int uppChIndex = parentTimeline.objectID.maxChildIndex;
					if (verbose) Debug.Log("processing timeline [" + curProgress.ToString() + "] " + processed.ToString() + " from " + lowChIndex.ToString() + " to " + uppChIndex.ToString());
					for (int id = lowChIndex; id <= uppChIndex; id++)
					{
						// The existing list is searched first, then the pending new timelines, so
						// a child reached twice gets one created timeline and not two.
						CommandTimeline childTimeline = commandTimelines.FirstOrDefault(x => x.commandType == SET_MATERIAL_COMMAND_NAME && x.objectID.meshIdInt == id && x.objectID.modelGuid == parentTimeline.objectID.modelGuid);
						if (childTimeline == null)
						{
							// forse, il timeline per il child look non exist -> adaugam in lista    
							childTimeline = timelinesToAdd.FirstOrDefault(x => x.commandType == SET_MATERIAL_COMMAND_NAME && x.objectID.meshIdInt == id && x.objectID.modelGuid == parentTimeline.objectID.modelGuid);
						}
						else if (childTimeline == parentTimeline)
						{
							// A timeline matching its own index is skipped.
							continue;
						}
						if (childTimeline == null)
						{
							// A new timeline for the same model, this mesh index and the parent's
							// submesh; Init resolves its object through anim. It is kept only if
							// that object exists with a Renderer, so copies queued for a dropped
							// one never reach commandTimelines.
							childTimeline = new CommandTimeline();
							childTimeline.objectID.modelGuid = parentTimeline.objectID.modelGuid;
							childTimeline.objectID.meshId = id.ToString();
							childTimeline.objectID.submeshId = subm;
							childTimeline.objectID.Init(anim);
							if (childTimeline.objectID.gameObject != null && childTimeline.objectID.gameObject.GetComponent<Renderer>() != null)
							{
								childTimeline.commandType = parentTimeline.commandType;
								timelinesToAdd.Add(childTimeline);
								addedTimelines++;
							}
						}

						foreach (BaseCommand c in parentTimeline.commands)
						{
							// Copies keep the source's times, end material and end color, and
							// target the child's object.
							SetMaterialCommand cmd = c as SetMaterialCommand;
							if (cmd.applyToChildrens == false) continue;
							SetMaterialCommand d = new SetMaterialCommand();
							d.objectID = childTimeline.objectID;
							d.startTime = cmd.startTime;
							d.endTime = cmd.endTime;
							d.endMaterial = cmd.endMaterial;
							d.endColor = cmd.endColor;
							commandsToAdd.Add(new CommandToAddToTimeline(childTimeline, d, cmd));
						}
					}
				}
				catch (Exception e)
				{
					// A failure on any one timeline aborts the whole pass and leaves the shared
					// list unchanged, since no edits happen before the final phase.
					CallCompletedWithFailure(e);
					yield break;
				}
				// Yields to the next frame once more than 0.1 s of real time has passed since the
				// last yield, spreading long lists over several frames.
				if (Time.realtimeSinceStartup - lastTime > 0.1f)
				{
					lastTime = Time.realtimeSinceStartup;
					yield return null;
				}
			}

			try
			{
				if (verbose) Debug.Log("total processed timelines " + processed.ToString());
				foreach (CommandTimeline timelineToRemove in timelinesToRemove)
				{
					commandTimelines.Remove(timelineToRemove);
				}
				curProgress++;
				// Same insertion rule as the highlight pass: initialise with the source step and
				// recompute times. Skip any copy whose absolute start and end both match an
				// existing command. A non-base step clears baseStepOnly.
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

				foreach (CommandTimeline timelineToAdd in timelinesToAdd)
				{
					// New timelines that received no command are discarded.
					if (timelineToAdd.commands.Count > 0)
					{
						commandTimelines.Add(timelineToAdd);
					}
				}
				if (addedTimelines > 0)
				{
					// Reordered by mesh index only when new timelines were appended.
					List<CommandTimeline> sorted = commandTimelines.OrderBy(x => x.objectID.meshIdInt).ToList();
					// Clear and AddRange keep the caller's list instance, so the caller sees the
					// new order; OrderBy is stable, so equal mesh indices keep their relative
					// order.
					commandTimelines.Clear();
					commandTimelines.AddRange(sorted);
				}
			}
			catch (Exception e)
			{
				CallCompletedWithFailure(e);
				yield break;
			}

			CallCompletedWithSuccess();
		}
	}
}
