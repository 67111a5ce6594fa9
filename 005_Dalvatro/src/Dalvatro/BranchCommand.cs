/*
 * Base for commands that point a step at a destination step and report, through
 * isConditionFulfilled, whether their condition holds at the current time. Subclasses set the flag
 * in GoToTime and decide how their own interactions are marked when the branch becomes the main
 * one. This class checks the destination in Init and builds the description text.
 */
using System.Linq;
using Dorlenia;

namespace Dalvatro
{
    public abstract class BranchCommand : BaseCommand
    {
        /// <summary>
        /// Holds a step uid; the NO_NEXT_STEP value means the branch ends the procedure.
        /// </summary>
        public int destinationStep = DorleniaStep.NO_NEXT_STEP;

        [System.Xml.Serialization.XmlIgnore]
        public bool isConditionFulfilled { get; protected set; }

        public override void Init(DorleniaStep step)
        {
            base.Init(step);

            if (destinationStep != DorleniaStep.NO_NEXT_STEP)
            {
                // base.Init must run first, because it sets step and so makes animation available.
                // An unknown uid only logs a warning and is kept as it is.
                if (animation.GetStepByUid(destinationStep) == null)
                {
                    UnityEngine.Debug.LogWarning($"invalid destinationStep {destinationStep} in procedure {animation.name}, command {uid}");
                }
            }
        }

        public override TimelineExecutionMode GetExecutionMode()
        {
            return Dalvatro.TimelineExecutionMode.ALL_IN_RANGE;
        }

        public virtual bool IsMainBranch()
        {
            return true;
        }

        /// <summary>
        /// Every interaction in the step not marked MANDATORY becomes OPTIONAL before the subclass
        /// marks its own interactions as the default option; the order matters because the second
        /// pass overrides the first.
        /// </summary>
        public void SetAsMainBranch()
        {
            foreach (var interaction in step.commands.OfType<InteractiveCommand>().Where(c => c.executionMode != InteractiveCommand.ExecutionMode.MANDATORY))
            {
                interaction.executionMode = InteractiveCommand.ExecutionMode.OPTIONAL;
            }

            SetDefaultOptionInInteractions();
        }

        protected abstract void SetDefaultOptionInInteractions();

        protected string GetDestinationStepDescription()
        {
            // Both a missing destination and a uid that no step has are shown as the end of the
            // procedure.
            if (destinationStep == DorleniaStep.NO_NEXT_STEP)
                return "END PROCEDURE";

            DorleniaStep destStep = animation.GetStepByUid(destinationStep);

            if (destStep == null)
                return "END PROCEDURE";

            return destStep.name;
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("BRANCH_COMMAND_NAME");
        }

        public override string GetDescriptiveCommandParams()
        {
            string paramDescription = GetDestinationStepDescription();

            // GetDestinationStepDescription returns the fixed text in both missing cases, so this
            // fallback is reached only when the destination step's name is null or empty.
            if (!string.IsNullOrEmpty(paramDescription)) return paramDescription;

            return TextManager.Translate("NODESTSTEP_COMMAND_PARAM");
        }

        public override string PrettyFormatString()
        {
            // The base text ends with a newline, so the destination appears on a line of its own,
            // after a leading comma.
            return $"{base.PrettyFormatString()}, destinationStep= {destinationStep}";
        }
    }
}
