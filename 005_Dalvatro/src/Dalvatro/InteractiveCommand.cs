/*
 * Adds a user-interaction state to timeline commands. Each instance records whether its action was
 * done, skipped or left untouched, and its execution mode decides what an untouched action counts
 * as. While the object system has move interaction enabled and the step has optionals, the timing
 * methods use the step's interactive window instead of the command's own interval. Subclasses set
 * actionStatus and call SetTimeWhenDone when the user finishes. GetStatus and SetStatus export and
 * restore that state as an OptionalStatus keyed by uid.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public abstract class InteractiveCommand : BaseCommand
    {
        public enum ExecutionMode
        {
            MANDATORY,
            DEFAULT_OPTION,
            OPTIONAL
        }

        public enum ActionStatus
        {
            untouched,
            actionDone,
            actionSkipped
        }

        [DefaultValue(ExecutionMode.MANDATORY)] public ExecutionMode executionMode = ExecutionMode.MANDATORY;

        [DefaultValue(false)] public bool isConfirmation;

        [XmlIgnore] protected ActionStatus actionStatus = ActionStatus.untouched;

        [XmlIgnore]
        public ulong timeWhenDone { get; private set; }

        /// <summary>
        /// Untouched mandatory and default-option actions count as done, and untouched optional
        /// ones do not; done is true and skipped is false whatever the mode.
        /// </summary>
        public bool IsActionDone()
        {
            switch (actionStatus)
            {
                case ActionStatus.untouched:
                    switch (executionMode)
                    {
                        case ExecutionMode.MANDATORY:
                            return true;
                        case ExecutionMode.DEFAULT_OPTION:
                            return true;
                        case ExecutionMode.OPTIONAL:
                            return false;
                    }

                    break;
                case ActionStatus.actionDone:
                    return true;
                case ActionStatus.actionSkipped:
                    return false;
            }

            // Reached only for enum values outside the listed ones, which then count as done.
            return true;
        }

        public override bool ContinueSkippingAllInteractions()
        {
            // A confirmation depends only on whether it was done. Otherwise only a mandatory
            // action that was done lets skipping continue, so an optional or default-option
            // command stops it.
            if (isConfirmation)
                return actionStatus == ActionStatus.actionDone;

            return executionMode == ExecutionMode.MANDATORY && actionStatus == ActionStatus.actionDone;
        }

        public override int GetAbsoluteStartTime()
        {
            if (animation.objectSystem.moveInteractionEnabled && step.hasOptionals) return step.interactiveAbsoluteStartTime;

            return absoluteStartTime;
        }

        public override int GetAbsoluteEndTime()
        {
            if (animation.objectSystem.moveInteractionEnabled && step.hasOptionals) return step.interactiveAbsoluteEndTime;

            return absoluteEndTime;
        }

        public override bool IsInsideInterval(int time)
        {
            if (animation.objectSystem.moveInteractionEnabled && step.hasOptionals)
                return time >= step.interactiveAbsoluteStartTime && time <= step.interactiveAbsoluteEndTime;

            return time >= absoluteStartTime && time <= absoluteEndTime;
        }

        protected void SetTimeWhenDone()
        {
            // Stored relative to the procedure's init timestamp rather than as an absolute time.
            timeWhenDone = TimeUtility.DateTimeToUnixTimeStamp(DateTime.UtcNow) - animation.objectSystem.timestampProcedureInit;
        }

        public OptionalStatus GetStatus()
        {
            // Mandatory commands export no status, and SetStatus ignores null, so their state is
            // never restored.
            if (executionMode == ExecutionMode.MANDATORY)
                return null;

            return new OptionalStatus { uid = uid, status = actionStatus, time = timeWhenDone };
        }

        public virtual void SetStatus(OptionalStatus newStatus)
        {
            if (newStatus == null)
                return;

            // A mismatch is only logged; the status is still applied.
            if (newStatus.uid != uid)
                Debug.LogError("uid mismatch");

            actionStatus = newStatus.status;
            timeWhenDone = newStatus.time;
        }

        public void LogActionDone()
        {
            Debug.Log($"InteractiveCommand uid {uid} executionMode={executionMode} actionStatus={actionStatus} actionDone={IsActionDone()}");
        }

        [Serializable]
        public class OptionalStatus
        {
            public int uid;
            public ActionStatus status;
            public ulong time;
        }
    }
}
