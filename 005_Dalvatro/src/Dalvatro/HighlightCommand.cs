/*
 * Lays an overlay color on the object named by objectID while the command is active and removes it
 * outside the interval, or keeps it after the end when keepEnabled is set. Init turns the color
 * string into the color used, falling back to the default. GoToTime reapplies or removes the
 * overlay on every call.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using Dorlenia.Lib3D;

namespace Dalvatro
{
    public class HighlightCommand : BaseCommand
    {
        public static readonly UnityEngine.Color DEFAULT_HIGHLIGHT_COLOR = new UnityEngine.Color(0.0f, 1.0f, 0.0f, 0.72f);

        /// <summary>
        /// Color text; null or empty selects DEFAULT_HIGHLIGHT_COLOR in Init.
        /// </summary>
        [System.ComponentModel.DefaultValue(null)]
        public string color;

        [System.ComponentModel.DefaultValue(false)]
        public bool keepEnabled;
        [System.ComponentModel.DefaultValue(false)]
        public bool applyToChildrens;

        private UnityEngine.Color highlightColor;

        //Called only when reading the command from input
        //It is not called when a command is created by another command (see DorleniaAnimation::Init())
        public override void Init(DorleniaStep step)
        {
            base.Init(step);

            if (string.IsNullOrEmpty(color))
            {
                highlightColor = DEFAULT_HIGHLIGHT_COLOR;
            }
            else
            {
                highlightColor = color.ThreadSafeColorFromHexString();
            }
        }

        public override int SecondarySortField()
        {
            // Commands limited to their own object return 1, and those that also cover children
            // return 0.
            if (!applyToChildrens)
                return 1;

            return 0;
        }

        public override bool GoToTime(int time, float frac)
        {
            // Without a resolved object nothing is changed. The warning is logged only once per
            // command instance, because SingleTimeWarning keeps a flag.
            if (objectID == null || objectID.gameObject == null)
            {
                if (objectID == null)
                {
                    SingleTimeWarning("missing gameobject");
                }
                else
                {
                    SingleTimeWarning("missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
                }
                return false;
            }

            // A time equal to the end already counts as ended here, so at absoluteEndTime the
            // overlay is removed unless keepEnabled is set.
            if (time >= GetAbsoluteEndTime())
            {
                if (keepEnabled)
                {
                    ApplyHighlight(time);
                }
                else
                {
                    RemoveHighlight(time);
                }
            }
            else if (IsTimeBeforeStart(time))
            {
                // Whether a time equal to the start counts as before it depends on
                // enableCommandsAtStepStart.
                RemoveHighlight(time);
            }
            else
            {
                ApplyHighlight(time);
            }

            return false;
        }

        private void RemoveHighlight(int time)
        {
            objectID.gameObject.RemoveOverlayColor(applyToChildrens, true);
        }

        private void ApplyHighlight(int time)
        {
            objectID.gameObject.SetOverlayColor(highlightColor, applyToChildrens);
        }

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("HIGHLIGHT_COMMAND_NAME");
        }

        public override string GetDescriptiveCommandParams()
        {
            if (objectID == null)
            {
                return TextManager.Translate("NOOBJECT_COMMAND_PARAM");
            }
            return objectID.GetDescriptiveName();
        }

        public override string PrettyFormatString()
        {
            string s = base.PrettyFormatString();
            s += ", keep= " + keepEnabled.ToString() + ", applyToChild= " + applyToChildrens.ToString();
            return s;
        }
    }
}
