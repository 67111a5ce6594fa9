/*
 * Drives a named model animation to a normalized position derived from the timeline time, so
 * scrubbing back and forth shows the matching point of the animation. Before the interval the
 * object gets a null animation at 0, from the end on the named animation at 1, and in between a
 * proportional value. It never asks for interaction.
 */
using Dorlenia;

namespace Dalvatro
{
    public class PlaySyncedAnimCommand : BaseCommand
    {
        public string animationName;

        public override bool GoToTime(int time, float frac)
        {
            if (objectID == null || objectID.gameObject == null)
            {
                if (objectID == null)
                    SingleTimeWarning("missing gameobject");
                else
                    SingleTimeWarning("missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
                return false;
            }

            if (time >= absoluteEndTime)
            {
                objectSystem.PlayModelAnimation(objectID, animationName, 1f);
            }
            else if (time < absoluteStartTime)
                objectSystem.PlayModelAnimation(objectID, null, 0f);
            else
            {
                // Timeline units are divided by the interval length, e.g. time 2500, frac 0.5, start 2000,
                // end 3000 gives 0.5; past the end it is fixed at 1 whatever the interval length.
                var AnimationTime = (time + frac - absoluteStartTime) / (float)(absoluteEndTime - absoluteStartTime);
                // The inside branch runs only when the start is strictly before the end, so the
                // division never sees a zero-length interval.
                objectSystem.PlayModelAnimation(objectID, animationName, AnimationTime);
            }

            return false;
        }


        /// <summary>
        /// Returns true, so this command never blocks while the user interacts.
        /// </summary>
        public override bool CanProceedWhileInteracting()
        {
            return true;
        }

        #region debug

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("PLAYSYNCANIM_COMMAND_NAME");
        }

        public override string GetDescriptiveCommandParams()
        {
            if (objectID == null)
                return TextManager.Translate("NOOBJECT_COMMAND_PARAM");
            return objectID.GetDescriptiveName();
        }

        public override string PrettyFormatString()
        {
            string prettyString = base.PrettyFormatString();

            prettyString += ", anim= " + animationName;
            return prettyString;
        }

        #endregion
    }
}
