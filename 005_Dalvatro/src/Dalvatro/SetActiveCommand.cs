/*
 * Shows or hides one object depending on the timeline time: before the interval it uses
 * startVisible, and from the end on endVisible. Inside the interval it already shows endVisible,
 * except exactly at the start, where the result depends on whether move interaction is enabled.
 */
using Dorlenia;

namespace Dalvatro
{
    public class SetActiveCommand : BaseCommand
    {
        public bool startVisible;
        public bool endVisible = true;

        /// <summary>
        /// Returns 1, below MoveCommand's 2.
        /// </summary>
        public override int TimelinePriority()
        {
            return 1;
        }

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
                objectSystem.SetVisible(objectID, endVisible);
            }
            else if (time < absoluteStartTime)
            {
                objectSystem.SetVisible(objectID, startVisible);
            }
            else
            {
                // Exactly at the start, interaction mode already applies the end visibility while
                // plain playback still shows the start one. One unit later, both show endVisible.
                if (time == absoluteStartTime)
                {
                    if (animation.objectSystem.moveInteractionEnabled)
                        objectSystem.SetVisible(objectID, endVisible);
                    else
                        objectSystem.SetVisible(objectID, startVisible);
                }
                else
                {
                    objectSystem.SetVisible(objectID, endVisible);
                }
            }

            return false;
        }

        public override bool CanProceedWhileInteracting()
        {
            return true;
        }

        #region debug

        public override string GetDescriptiveCommandName()
        {
            // Named as a hide when endVisible is false, otherwise as a show.
            return endVisible == false ? TextManager.Translate("HIDE_COMMAND_NAME") : TextManager.Translate("SHOW_COMMAND_NAME");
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

            prettyString += ", startVisible= " + startVisible.ToString() + ", endVisible= " + endVisible.ToString();
            return prettyString;
        }

        #endregion
    }
}
