/*
 * A branch whose condition holds at every time in its interval, and which counts as main only when
 * no other branch in its step does.
 */
using System.Linq;
using Dorlenia;

namespace Dalvatro
{
    public class DefaultBranchCommand : BranchCommand
    {
        public override bool GoToTime(int time, float frac)
        {
            if (time > absoluteEndTime)
            {
                isConditionFulfilled = false;
            }
            else if (time < absoluteStartTime)
            {
                isConditionFulfilled = false;
            }
            else

            {
                // Both ends of the interval count as inside, and the branch never asks for
                // interaction.
                isConditionFulfilled = true;
            }

            return false;
        }

        protected override void SetDefaultOptionInInteractions()
        {
            //nothing to do, default branch has no interactions
        }
        
        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("DEFAULTBRANCH_COMMAND_NAME");
        }

        public override bool IsMainBranch()
        {
            // The uid check skips this command itself. Other default branches are ignored, so two
            // of them can both report main.
            return step.commands.FirstOrDefault(c => c.uid != uid && c is BranchCommand bc && !(c is DefaultBranchCommand) && bc.IsMainBranch()) == null;
        }
    }
}
