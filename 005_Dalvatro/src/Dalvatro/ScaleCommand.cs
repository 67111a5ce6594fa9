/*
 * Scales one object uniformly from startScale to endScale across its interval, linearly in
 * between. Init turns the two scalars into uniform vectors, so it must run after the scales are
 * set; GoToTime then writes the matching scale for any time. Like MoveCommand, it can add a
 * highlight child command over the same interval.
 */
using System.ComponentModel;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class ScaleCommand : BaseCommand
    {
        [DefaultValue(true)] public bool highlight = true;

        public float startScale;
        public float endScale;

        private Vector3 startScaleVector;
        private Vector3 endScaleVector;

        public override void Init(DorleniaStep step)
        {
            base.Init(step);
            // Later changes to startScale or endScale have no effect until Init runs again.
            startScaleVector = new Vector3(startScale, startScale, startScale);
            endScaleVector = new Vector3(endScale, endScale, endScale);
        }

        public override BaseCommand ExtractChildCommand()
        {
            //for highlighting
            if (highlight == false)
                return null;

            if (objectID == null || objectID.gameObject == null)
            {
                return null;
            }

            // The highlight uses the negated uid and no color, unlike MoveCommand's.
            return new HighlightCommand
            {
                uid = -uid,
                objectID = objectID,
                startTime = startTime,
                endTime = endTime,
                applyToChildrens = true,
                keepEnabled = false
            };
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
                objectSystem.SetLocalScale(objectID, endScaleVector);
            }
            else if (time <= absoluteStartTime)
            {
                objectSystem.SetLocalScale(objectID, startScaleVector);
            }
            else
            {
                // Reached only when start < time < end, so the interval is never zero. For
                // example, start 0, end 100, time 25 and frac 0 with scales 1 and 2 give t 0.25
                // and a scale of 1.25.
                var t = (time + frac - absoluteStartTime) / (absoluteEndTime - absoluteStartTime);
                objectSystem.SetLocalScale(objectID, Vector3.Lerp(startScaleVector, endScaleVector, t));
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
            return TextManager.Translate("SCALE_COMMAND_NAME");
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

            prettyString += ", startScale= " + startScale.ToString() + ", endScale= " + endScale.ToString();
            return prettyString;
        }

        #endregion
    }
}
