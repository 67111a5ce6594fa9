/*
 * Switches double-face rendering on one object's DoubleFaceMesh component by timeline time:
 * startDoubleFace before the interval, endDoubleFace from its start on. The component is looked up
 * on the first GoToTime call that finds a live object, and the result is cached.
 */
using System.ComponentModel;
using Dorlenia;
using Dorlenia.Lib3D;

namespace Dalvatro
{
    public class SetDoubleFaceCommand : BaseCommand
    {
        [DefaultValue(false)]
        public bool startDoubleFace;

        [DefaultValue(true)]
        public bool endDoubleFace = true;

        private DoubleFaceMesh doubleFaceMesh;
        /// <summary>
        /// Set once and never reset, so a component added later is not found.
        /// </summary>
        private bool componentSearched = false;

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

            //search component only once
            if (componentSearched == false)
            {
                componentSearched = true;

                doubleFaceMesh = objectID.gameObject.GetComponent<DoubleFaceMesh>();
                // A missing component is warned about once. Later calls skip the lookup, and
                // SetDoubleMesh does nothing with the null reference.
                if (doubleFaceMesh == null)
                {
                    UnityEngine.Debug.LogWarning("missing doubleFace component " + objectID.modelGuid + " mesh=" + objectID.meshId);
                    return false;
                }
            }

            if (time >= absoluteEndTime)
            {
                SetDoubleMesh(endDoubleFace);
            }
            else if (time < absoluteStartTime)
            {
                SetDoubleMesh(startDoubleFace);
            }
            else
            {
                // From the start on, including exactly at the start, the end state already
                // applies.
                SetDoubleMesh(endDoubleFace);
            }

            return false;
        }

        private void SetDoubleMesh(bool enable)
        {
            if (doubleFaceMesh != null)
            {
                doubleFaceMesh.SetDoubleFace(enable);
            }
        }

        #region debug

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("SETDOUBLEFACE_COMMAND_NAME");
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

            // Only endDoubleFace is printed.
            prettyString += ", endDoubleFace= " + endDoubleFace.ToString();
            return prettyString;
        }

        #endregion
    }
}
