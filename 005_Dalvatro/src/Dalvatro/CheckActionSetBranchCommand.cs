/*
 * A branch whose condition holds when one set of interactions has been done in an allowed order
 * and another set has not been done. Init turns the serialized uid lists into command references.
 * GoToTime evaluates the condition at each time. SetDefaultOptionInInteractions marks the done set
 * as the default path, and IsMainBranch recognises that marking.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class CheckActionSetBranchCommand : BranchCommand
    {
        public struct ActionWithPriority
        {
            public int uid;
            /// <summary>
            /// Actions are expected to be done in non-decreasing priority; equal priorities,
            /// including the default 0, may be done in any order.
            /// </summary>
            [DefaultValue(0)] public int priority;
        }

        public List<ActionWithPriority> actionDoneUids = new List<ActionWithPriority>();
        public List<int> actionNotDoneUids = new List<int>();

        private List<CommandWithPriority> actionsDone = new List<CommandWithPriority>();
        private List<InteractiveCommand> actionsNotDone = new List<InteractiveCommand>();

        private struct CommandWithPriority
        {
            public InteractiveCommand command;
            public int priority;
        }

        public override void Init(DorleniaStep step)
        {
            base.Init(step);

            // Each uid is looked up among every command of every step, and the first match wins. A
            // uid that matches nothing, or matches a non-interactive command, is logged and left
            // out, so it no longer affects the condition.
            foreach (var item in actionDoneUids)
            {
                InteractiveCommand command = animation.steps.SelectMany(s => s.commands).FirstOrDefault(c => c.uid == item.uid) as InteractiveCommand;
                if (command != null)
                {
                    actionsDone.Add(new CommandWithPriority
                    {
                        command = command,
                        priority = item.priority
                    });
                }
                else
                {
                    Debug.LogWarning(string.Format("InteractiveCommand with uid {0} not found", item.uid));
                }
            }

            foreach (var uid in actionNotDoneUids)
            {
                InteractiveCommand command = animation.steps.SelectMany(s => s.commands).FirstOrDefault(c => c.uid == uid) as InteractiveCommand;
                if (command != null)
                {
                    actionsNotDone.Add(command);
                }
                else
                {
                    Debug.LogWarning(string.Format("InteractiveCommand with uid {0} not found", uid));
                }
            }
        }

        public override bool GoToTime(int time, float frac)
        {
            // Outside the interval the condition is false. Here a time equal to absoluteStartTime
            // counts as inside, whatever enableCommandsAtStepStart says.
            if (time > absoluteEndTime)
            {
                isConditionFulfilled = false;
                return false;
            }
            else if (time < absoluteStartTime)
            {
                isConditionFulfilled = false;
                return false;
            }
            else

            {
                // With both lists empty, the condition holds at any time inside the interval.
                isConditionFulfilled = actionsDone.All(x => x.command.IsActionDone()) && actionsNotDone.All(x => !x.IsActionDone());

                if (isConditionFulfilled)
                {
                    // Sorting by completion time and comparing neighbours rejects any out-of-order
                    // pair. Example: priority 2 done at 3000 and priority 1 done at 5000 sort to 2
                    // then 1, and because 2 > 1 the condition becomes false.
                    List<CommandWithPriority> doneOrdered = actionsDone.OrderBy(x => x.command.timeWhenDone).ToList();

                    for (int i = 1; i < doneOrdered.Count; i++)
                    {
                        if (doneOrdered[i - 1].priority > doneOrdered[i].priority)
                        {
                            isConditionFulfilled = false;
                            break;
                        }
                    }
                }

                // This branch never asks for interaction itself.
                return false;
            }
        }

        public override bool IsMainBranch()
        {
            // Matches the marking SetAsMainBranch leaves: done actions as DEFAULT_OPTION and
            // not-done actions as OPTIONAL. A not-done action that is MANDATORY keeps this false.
            var mainPathLogCheck = actionsDone.All(x => x.command.executionMode == InteractiveCommand.ExecutionMode.DEFAULT_OPTION) && actionsNotDone.All(x => x.executionMode == InteractiveCommand.ExecutionMode.OPTIONAL);

            return mainPathLogCheck;
        }

        protected override void SetDefaultOptionInInteractions()
        {
            foreach (var item in actionsDone)
            {
                item.command.executionMode = InteractiveCommand.ExecutionMode.DEFAULT_OPTION;
            }
        }

        public int GetPriorityOfAction(int uid)
        {
            // Reads the serialized list, so it works before Init and also for uids left out there.
            // The first match is returned, or -1 when the uid is absent.
            for (int i = 0; i < actionDoneUids.Count; i++)
            {
                if (actionDoneUids[i].uid == uid)
                    return actionDoneUids[i].priority;
            }

            return -1;
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("CHECKACTIONSETBRANCH_COMMAND_NAME");
        }
    }
}
