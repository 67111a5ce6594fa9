/*
 * Starts a named model animation on one object according to where the timeline time falls relative
 * to the command's interval. It never asks for user interaction.
 */
using Dorlenia;

namespace Dalvatro
{
    public class PlayAnimCommand : BaseCommand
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

            // From the end on, the animation is started with the flag true. Before the start it is
            // called with a null name, and from the start up to the end with the name and false,
            // so a time equal to the start counts as inside.
            if (time >= absoluteEndTime)
            {
                objectSystem.StartPlayModelAnimation(objectID, animationName, true);
            }
            else if (time < absoluteStartTime)
                objectSystem.StartPlayModelAnimation(objectID, null, false);
            else
                objectSystem.StartPlayModelAnimation(objectID, animationName, false);

            return false;
        }

        /// <summary>
        /// Returns true, so this command never holds up progress during an interaction.
        /// </summary>
        public override bool CanProceedWhileInteracting()
        {
            return true;
        }

        #region debug

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("PLAYANIM_COMMAND_NAME");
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
