using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// a step is a sequence of commands that must be all executed
    /// in serial or parallel way in acoordance with its command list
    /// commands ModifiyPath don't make a visual step but just performs
    /// a change in procedure path to go to another step
    /// </summary>
    public partial class DorleniaStep
    {
        [XmlIgnore]
        public float duration => endTime - startTime;

        [XmlIgnore]
        public int absoluteStartTime { get; private set; }

        [XmlIgnore]
        public int absoluteEndTime { get; private set; }

        /// <summary>
        /// absoluteStartTime below 0 keeps the previous start, so only the end and command times
        /// are recomputed. The base step always gets the fixed negative sentinels.
        /// </summary>
        public void RecalculateTimings(int absoluteStartTime = -1)
        {
            // Clearing labelLenght makes the label length be computed again.
            labelLenght = 0;
            if (!isBaseStep)
            {
                if (absoluteStartTime >= 0)
                    this.absoluteStartTime = absoluteStartTime + (int)(startTime * FlexAnimator.SECOND);
                absoluteEndTime = this.absoluteStartTime + (int)(duration * FlexAnimator.SECOND);
                foreach (var command in commands)
                    command.RecalculateTimings(this.absoluteStartTime);
            }
            else
            {
                this.absoluteStartTime = RESET_TIME_MS;
                absoluteEndTime = BASE_STEP_TIME_MS;
            }
        }


        /// <summary>
        /// Animation to the state of the final frame before this step, without applying animations
        /// </summary>
        public void ApplyPreviousStepState (int absoluteTime = -1)
        {
            // A negative time means this step's own start time.
            if (absoluteTime < 0)
                absoluteTime = absoluteStartTime;
            if (prevExecutedStep != null)
            {
                // The state is rebuilt from the predecessor's commands at the given time, with no
                // animation.
                prevExecutedStep.ApplyState(absoluteTime);
            } else
            {
                // With no known predecessor, the step's targets are reset to their original
                // transforms. A reachable step in this state is logged.
                foreach (var cmd in commands)
                {
                    cmd.ResetTransform();
                }
                if (reachable)
                    Debug.LogWarning("check execorder of steps in procedure designer. step " + uid + " previous is unknown");
            }
        }


        /// <summary>
        /// the reset to the initial state to be performed when applying this step (i.e. go to this step from baseStep)
        /// </summary>
        public void ApplyState (int absoluteTime)
        {
            // Base-step commands are not replayed here.
            if (isBaseStep)
                return;
            foreach (var command in commands)
                command.ApplyState(absoluteTime);
        }
    }
}
