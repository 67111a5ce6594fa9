/*
 * Moves and/or rotates one object over a timeline interval, interpolating local position from
 * startPos to endPos and local rotation from startOrientation by endAngleDegree about
 * rotationAxis. Init builds the orientations. GoToTime places the object for a given time and,
 * while the time is inside the interval and the object is an interactable model, hands control to
 * the object system so the user can drive it. The user's input arrives through
 * ApplyParametricPosition as a 0..1 parameter, which marks the action done once the object is
 * within tolerance of the end. InteractionEnded and UpdateInteractionStatus then judge the final
 * pose and snap it.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class MoveCommand : InteractiveCommand
    {
        public enum InteractionType
        {
            MOVE,
            ROTATE
        }

        /// <summary>
        /// When true, ExtractChildCommand adds a highlight over the same interval; highlightColor
        /// is passed on to it.
        /// </summary>
        [DefaultValue(true)] public bool highlight = true;
        [DefaultValue(null)] public string highlightColor;

        [DefaultValue(false)] public bool moveEnabled;
        public Vector3 startPos;
        public Vector3 endPos;

        public Vector3 startEulers = Vector3.zero;

        [DefaultValue(0f)] public float endAngleDegree;
        public Vector3 rotationAxis = Vector3.zero;

        /// <summary>
        /// Backing field for endEulers. It is private, so it is not serialized, and the rotation
        /// survives in XML only as endAngleDegree and rotationAxis.
        /// </summary>
        private Vector3 _endEulers;

        /// <summary>
        /// Not serialized. Only CalculateQuaternions sets it true, when there is a nonzero angle,
        /// and Clean clears it.
        /// </summary>
        [XmlIgnore] internal bool rotationEnabled;

        [DefaultValue(InteractionType.MOVE)] public InteractionType interactionType = InteractionType.MOVE;
        [DefaultValue(true)] public bool interactable = true;
        [DefaultValue(true)] public bool showGhost = true;

        [DefaultValue(false)] public bool moveOnClick;

        /// <summary>
        /// True while GoToTime has handed this command to the object system for user interaction.
        /// It is cleared outside the interval, on StopInteraction, and when InteractionEnded
        /// accepts the pose.
        /// </summary>
        private bool requireInteraction;

        /// <summary>
        /// XmlSerializer honours these ShouldSerialize methods, so vectors that are approximately
        /// zero are left out of the XML and read back as zero.
        /// </summary>
        public bool ShouldSerializestartPos()
        {
            return !VectorUtility.Approximately(startPos, Vector3.zero);
        }

        public bool ShouldSerializeendPos()
        {
            return !VectorUtility.Approximately(endPos, Vector3.zero);
        }

        public bool ShouldSerializestartEulers()
        {
            return !VectorUtility.Approximately(startEulers, Vector3.zero);
        }

        public bool ShouldSerializerotationAxis()
        {
            return !VectorUtility.Approximately(rotationAxis, Vector3.zero);
        }

        [XmlIgnore]
        public Vector3 endEulers
        {
            get => _endEulers;
            // Setting this recomputes endAngleDegree and rotationAxis from startEulers, so
            // startEulers must already hold its final value.
            set
            {
                _endEulers = value;
                CalculateAxisAngle();
            }
        }

        [XmlIgnore]
        public bool hasRotation => !Mathf.Approximately(endAngleDegree, 0f);

        //inverval values
        [XmlIgnore]
        public Quaternion startOrientation { get; private set; }

        [XmlIgnore]
        public Quaternion endOrientation { get; private set; }

        [XmlIgnore]
        public float lerpValue { get; private set; }

        public override int TimelinePriority()
        {
            return 2;
        }

        public override void Init(DorleniaStep step)
        {
            base.Init(step);

            // Only checks the type: MOVE and ROTATE need no setup here, and anything else is just
            // logged.
            switch (interactionType)
            {
                case InteractionType.MOVE:
                    break;
                case InteractionType.ROTATE:
                    break;
                default:
                    Debug.LogWarning($"unsupported interaction type {interactionType}");
                    break;
            }

            lerpValue = 0f;

            // Orientations are built from the serialized fields here. Changing startEulers,
            // endAngleDegree or rotationAxis afterwards has no effect until CalculateQuaternions
            // runs again, as it does in SetStartPosition and SetEndPosition.
            CalculateQuaternions();
        }

        private void CalculateQuaternions()
        {
            startOrientation = Quaternion.Euler(startEulers);

            if (hasRotation)
            {
                // The delta is multiplied on the left, so it is applied about rotationAxis after
                // the start orientation. For example, startEulers (0,0,0), endAngleDegree 90 and
                // axis (0,1,0) give an end orientation equal to Euler (0,90,0).
                var q = Quaternion.AngleAxis(endAngleDegree, rotationAxis);
                // rotationEnabled is only ever set true here; the else branch leaves any previous
                // value in place.
                rotationEnabled = true;
                endOrientation = q * startOrientation;
            }
            else
                endOrientation = startOrientation;
        }

        public override void Clean()
        {
            base.Clean();
            // A disabled or zero-length move is cleared to zero vectors, so ShouldSerialize drops
            // them.
            if (!moveEnabled || VectorUtility.Approximately(startPos, endPos))
            {
                moveEnabled = false;
                startPos = Vector3.zero;
                endPos = Vector3.zero;
            }

            // A rotation with no angle or no axis is cleared the same way; startEulers is only
            // reset in this case.
            if (!hasRotation || VectorUtility.Approximately(rotationAxis, Vector3.zero))
            {
                rotationEnabled = false;

                endAngleDegree = 0f;
                startEulers = Vector3.zero;
                rotationAxis = Vector3.zero;
            }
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

            // The highlight covers the same start and end times and uses the negated uid.
            return new HighlightCommand
            {
                uid = -uid,
                objectID = objectID,
                startTime = startTime,
                endTime = endTime,
                applyToChildrens = true,
                keepEnabled = false,
                color = highlightColor
            };
        }

        //A move command is removeable only if it is not a rotation and is not a movement (or it is one but really small).
        public override bool RemoveableCommand()
        {
            if (hasRotation)
                return false;

            var removeable = true;
            if (moveEnabled)
            {
                // Removeable only when start and end coincide; a disabled move never blocks
                // removal, even if its positions differ.
                removeable = Mathf.Approximately((endPos - startPos).sqrMagnitude, 0);
            }

            return removeable;
        }

        public override bool InteractionRequireVisibleObject()
        {
            return interactable;
        }

        internal void SetOrientation(Quaternion orientation)
        {
            // Start and end both become the given orientation, so the command no longer rotates.
            startOrientation = endOrientation = orientation;

            Vector3 eulers = orientation.eulerAngles;
            // In this chain the endEulers setter runs before startEulers is assigned, so its
            // axis-angle is computed from the old start. The next two lines overwrite that result
            // with zero.
            startEulers = endEulers = eulers;
            endAngleDegree = 0;
            rotationAxis = Vector3.zero;
        }

        private void CalculateAxisAngle()
        {
            // The axis-angle is the delta q2 * inverse(q1), matching the q * startOrientation form
            // used by CalculateQuaternions. For example, start (0,0,0) and end (0,90,0) give 90
            // degrees about (0,1,0) before normalization.
            var q1 = Quaternion.Euler(startEulers);
            var q2 = Quaternion.Euler(endEulers);

            var axisAngleTransform = q2 * Quaternion.Inverse(q1);

            axisAngleTransform.ToAngleAxis(out endAngleDegree, out rotationAxis);
            endAngleDegree = MathUtility.NormalizeAngle(endAngleDegree);
            // A near-zero delta is stored as exactly zero angle and zero axis, which hasRotation
            // and Clean treat as no rotation.
            if (!hasRotation)
            {
                endAngleDegree = 0f;
                rotationAxis = Vector3.zero;
            }
        }

        /// <summary>
        /// Only enabled components are written, so an object without a move keeps whatever position
        /// other commands gave it.
        /// </summary>
        private void SetStartStatus()
        {
            if (moveEnabled)
                objectSystem.SetLocalPosition(objectID, startPos);
            if (rotationEnabled)
                objectSystem.SetLocalRotation(objectID, startOrientation);

            lerpValue = 0f;
        }

        private void SetEndStatus()
        {
            if (moveEnabled)
                objectSystem.SetLocalPosition(objectID, endPos);
            if (rotationEnabled)
                objectSystem.SetLocalRotation(objectID, endOrientation);

            lerpValue = 1f;
        }

        //returns if an interaction has been required
        public override bool GoToTime(int time, float frac)
        {
            // Without a live object nothing is moved and no interaction is requested; the warning
            // goes through SingleTimeWarning.
            if (objectID == null || objectID.gameObject == null)
            {
                if (objectID == null)
                    SingleTimeWarning("missing gameobject");
                else
                    SingleTimeWarning("missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
                return false;
            }

            // These may be the step's interactive window instead of the command's own interval;
            // see the overrides below.
            int endAbsTime = GetAbsoluteEndTime();
            int startAbsTime = GetAbsoluteStartTime();
            // Past the end, the pose depends on the outcome. Untouched mandatory and
            // default-option commands and done actions end at the end pose. Untouched optional
            // actions and skipped non-mandatory ones return to the start pose.
            if (time >= endAbsTime)
            {
                switch (actionStatus)
                {
                    case ActionStatus.untouched:
                        switch (executionMode)
                        {
                            case ExecutionMode.MANDATORY:
                                SetEndStatus();
                                break;
                            case ExecutionMode.DEFAULT_OPTION:
                                SetEndStatus();
                                break;
                            case ExecutionMode.OPTIONAL:
                                SetStartStatus();
                                break;
                        }

                        break;
                    case ActionStatus.actionDone:
                        SetEndStatus();
                        break;
                    case ActionStatus.actionSkipped:
                        if (executionMode == ExecutionMode.MANDATORY)
                            SetEndStatus();
                        else
                            SetStartStatus();
                        break;
                }

                requireInteraction = false;
            }
            else if (time <= startAbsTime)
            {
                // At or before the start, including a time equal to the start, the object is at
                // the start pose.
                SetStartStatus();
                requireInteraction = false;
            }
            else
            {
                // Interaction is requested only for an interactable Model while move interaction
                // is enabled, and only if the chosen interaction type has something to do.
                requireInteraction = interactable && animation.objectSystem.moveInteractionEnabled;
                if (objectID.objectType != ObjectType.Model)
                    requireInteraction = false;


                // A move whose start and end coincide needs no user input, even when moveEnabled
                // is set.
                var unmovingObject = Mathf.Approximately((endPos - startPos).sqrMagnitude, 0);

                switch (interactionType)
                {
                    case InteractionType.MOVE:
                        if (!moveEnabled || unmovingObject)
                            requireInteraction = false;
                        break;
                    case InteractionType.ROTATE:
                        if (!rotationEnabled)
                            requireInteraction = false;
                        break;
                    default: //unsupported
                        requireInteraction = false;
                        break;
                }

                switch (executionMode)
                {
                    case ExecutionMode.MANDATORY:
                        // Interpolates over the command's own absolute interval. For example,
                        // start 1000, end 2000, time 1250 and frac 0.5 give 250.5 / 1000 = 0.2505.
                        lerpValue = (time + frac - absoluteStartTime) / (absoluteEndTime - absoluteStartTime); //from 0 to 1
                        break;
                    case ExecutionMode.DEFAULT_OPTION:
                        lerpValue = (time + frac - absoluteStartTime) / (absoluteEndTime - absoluteStartTime); //from 0 to 1
                        break;
                    case ExecutionMode.OPTIONAL:
                        // Optional actions stay at the start pose until the user performs them.
                        lerpValue = 0f;
                        break;
                }

                // When the user must act, the object waits at the start pose for them to drive it.
                if (requireInteraction)
                    lerpValue = 0f;

                if (moveEnabled)
                    objectSystem.SetLocalPosition(objectID, Vector3.Lerp(startPos, endPos, lerpValue));

                // Without an angle but with rotationEnabled set, the start orientation is still
                // applied.
                if (hasRotation)
                    SetLocalRotationPercent(lerpValue);
                else if (rotationEnabled)
                    objectSystem.SetLocalRotation(objectID, startOrientation);

                // Being inside the interval resets any done or skipped status, so scrubbing back
                // into it makes the action pending again.
                actionStatus = ActionStatus.untouched;
                // StartInteraction is called on each GoToTime call while the time is inside the
                // interval and interaction is required.
                if (requireInteraction)
                    objectSystem.StartInteraction(this);
            }

            // Outside the interval this is false, so only the inside branch can report a pending
            // interaction.
            return requireInteraction;
        }

        public override void StopInteraction()
        {
            // Only calls the object system when this command had started an interaction.
            if (requireInteraction)
            {
                objectSystem.StopInteraction(objectID, false);
                requireInteraction = false;
            }
        }

        public void SetStartPosition(ObjectSystemFacade objSystem)
        {
            // Quaternions are rebuilt first, so edits made after Init are honoured; the facade
            // passed in is used instead of objectSystem.
            CalculateQuaternions();
            if (rotationEnabled)
                objSystem.SetLocalRotation(objectID, startOrientation);
            if (moveEnabled)
                objSystem.SetLocalPosition(objectID, startPos);
        }

        public void SetEndPosition(ObjectSystemFacade objSystem)
        {
            CalculateQuaternions();
            if (rotationEnabled)
                objSystem.SetLocalRotation(objectID, endOrientation);
            if (moveEnabled)
                objSystem.SetLocalPosition(objectID, endPos);
        }

        // Returns the limited value between 0 and 1
        public float ApplyParametricPosition(float t)
        {
            // Input outside 0..1 is clamped, so the returned value is always in that range.
            t = Mathf.Clamp01(t);

            if (moveEnabled)
            {
                var transform = objectID.gameObject.transform;
                // Positions are compared in world space through the parent transform, so the
                // object must have a parent.
                var posWorld = transform.parent.TransformPoint(Vector3.Lerp(startPos, endPos, t));

                var endPosWorld = transform.parent.TransformPoint(endPos);
                var distanceVector = transform.parent.TransformPoint(startPos) - endPosWorld;
                var distanceSqrMagnitude = distanceVector.sqrMagnitude;
                // The squared tolerance is the smaller of the absolute positionTolerance and a
                // fraction of the travel. For example, positionTolerance 0.05 and
                // moveToleranceRatio 0.1 allow 0.05 units for a 3-unit move but only 0.02 for a
                // 0.2-unit move.
                var tolerance = Mathf.Min(objectSystem.positionTolerance * objectSystem.positionTolerance, distanceSqrMagnitude * objectSystem.moveToleranceRatio * objectSystem.moveToleranceRatio);
                if (interactionType == InteractionType.MOVE)
                {
                    // Getting close enough to the end marks the action done, records the time and
                    // snaps the parameter to 1.
                    if ((posWorld - endPosWorld).sqrMagnitude < tolerance)
                    {
                        actionStatus = ActionStatus.actionDone;
                        SetTimeWhenDone();
                        t = 1;
                    }
                }

                objectSystem.SetLocalPosition(objectID, Vector3.Lerp(startPos, endPos, t));
            }

            // Rotation follows the same parameter, so for a MOVE command a t snapped to 1 also
            // completes the rotation.
            if (rotationEnabled)
            {
                SetLocalRotationPercent(t);
                if (interactionType == InteractionType.ROTATE)
                {
                    // Compares the remaining angle endAngleDegree * (1 - t) with
                    // rotationTolerance. For example, 90 degrees at t 0.95 leaves 4.5, which
                    // counts as done only if the tolerance exceeds it.
                    if (Mathf.Abs(endAngleDegree - endAngleDegree * t) < objectSystem.rotationTolerance)
                    {
                        actionStatus = ActionStatus.actionDone;
                        SetTimeWhenDone();
                        t = 1;

                        objectSystem.SetLocalRotation(objectID, endOrientation);
                        if (moveEnabled)
                        {
                            // A finished rotation also snaps an enabled move to its end position.
                            objectSystem.SetLocalPosition(objectID, endPos);
                        }
                    }
                }
            }

            // Stored so that GetCurrentTotalRotation, CheckFinalRotationWithTolerance and
            // InteractionProgress see the latest value.
            lerpValue = t;

            return t;
        }

        internal float GetCurrentTotalRotation()
        {
            // Degrees covered so far; for example, 90 degrees at lerpValue 0.5 gives 45.
            return endAngleDegree * lerpValue;
        }

        public override void UpdateInteractionStatus()
        {
            switch (interactionType)
            {
                case InteractionType.MOVE:
                    // Each call decides between done and skipped from the current pose; an unknown
                    // type leaves the status unchanged.
                    actionStatus = CheckFinalPositionWithTolerance() ? ActionStatus.actionDone : ActionStatus.actionSkipped;
                    break;
                case InteractionType.ROTATE:
                    actionStatus = CheckFinalRotationWithTolerance() ? ActionStatus.actionDone : ActionStatus.actionSkipped;
                    break;
                default:
                    Debug.LogWarning($"unsupported interaction type {interactionType} in command {uid}");
                    break;
            }
        }

        // The tolerance is relative to the command movement, so if we want to move 3 meters in 100 meters
        // of scene we should be really close to the destination of those 3 meters. If we move a thinking/close
        // small object, we would accept a really bigger error.
        public override bool InteractionEnded()
        {
            if (requireInteraction)
            {
                // Only a pending interaction is checked; otherwise the existing status is
                // reported.
                UpdateInteractionStatus();

                if (actionStatus == ActionStatus.actionDone)
                {
                    // On success the time is recorded, the interaction is stopped and the object
                    // is snapped to the exact end pose.
                    SetTimeWhenDone();

                    objectSystem.StopInteraction(objectID, false);
                    if (moveEnabled)
                        objectSystem.SetLocalPosition(objectID, endPos);
                    if (rotationEnabled)
                        objectSystem.SetLocalRotation(objectID, endOrientation);

                    requireInteraction = false;
                }
            }

            // Also true for an action completed earlier, even when no interaction is pending.
            return actionStatus == ActionStatus.actionDone;
        }

        private bool CheckFinalPositionWithTolerance()
        {
            var result = true;
            if (moveEnabled)
            {
                // Uses the object's actual world position, not the interpolated one.
                var transform = objectID.gameObject.transform;
                var endPosWorld = transform.parent.TransformPoint(endPos);
                var distanceVector = transform.parent.TransformPoint(startPos) - endPosWorld;
                var distanceSqrMagnitude = distanceVector.sqrMagnitude;

                // A start and end closer than 0.001 units in world space count as reached.
                if (distanceSqrMagnitude < 0.000001f)
                {
                    result = true;
                }
                else
                {
                    var tolerance = Mathf.Min(objectSystem.positionTolerance * objectSystem.positionTolerance, distanceSqrMagnitude * objectSystem.moveToleranceRatio * objectSystem.moveToleranceRatio);
                    result = result && (transform.position - endPosWorld).sqrMagnitude < tolerance;
                }
            }

            return result;
        }

        private bool CheckFinalRotationWithTolerance()
        {
            var result = true;
            if (rotationEnabled)
            {
                var transform = objectID.gameObject.transform;
                // Both conditions are needed: the parameter must be at least 0.99, and the actual
                // local rotation must be within rotationTolerance degrees of the end, since
                // Quaternion.Angle returns degrees.
                result = lerpValue >= 0.99f &&
                         Quaternion.Angle(transform.localRotation, endOrientation) < objectSystem.rotationTolerance;
            }

            return result;
        }

        public override float InteractionProgress()
        {
            if (requireInteraction)
            {
                // InteractionEnded has side effects: it can mark the action done, stop the
                // interaction and snap the object, so asking for progress can finish the
                // interaction.
                if (InteractionEnded())
                    return 1f;
                return lerpValue;
            }

            return base.InteractionProgress();
        }

        public override bool InteractionRequireSync()
        {
            // Uses the same conditions GoToTime uses to request interaction, except that ROTATE
            // also needs a nonzero angle.
            var require = interactable && animation.objectSystem.moveInteractionEnabled;
            if (objectID.objectType != ObjectType.Model)
                require = false;
            switch (interactionType)
            {
                case InteractionType.MOVE:
                    var unmovingObject = Mathf.Approximately((endPos - startPos).sqrMagnitude, 0);
                    if (!moveEnabled || unmovingObject)
                        require = false;
                    break;
                case InteractionType.ROTATE:
                    if (!rotationEnabled || !hasRotation)
                        require = false;
                    break;
                default:
                    require = false;
                    break;
            }

            if (require)
                return true;

            return base.InteractionRequireSync();
        }

        public override bool CanProceedWhileInteracting()
        {
            // A non-interactable move never blocks progress.
            if (interactable == false)
                return true;

            return base.CanProceedWhileInteracting();
        }

        private void SetLocalRotationPercent(float t)
        {
            //This method lets choosing the rotation angle because the user must manage the rotation better
            var q = Quaternion.AngleAxis(endAngleDegree * t, rotationAxis);
            // The angle scales linearly with t and is applied on the left of startOrientation, as
            // in CalculateQuaternions. t is not clamped here, so values outside 0..1 over- or
            // under-rotate.
            objectSystem.SetLocalRotation(objectID, q * startOrientation);
        }

        public override int GetAbsoluteStartTime()
        {
            // Non-interactable commands always use their own interval, never the step's
            // interactive window.
            if (interactable == false)
            {
                return absoluteStartTime;
            }

            return base.GetAbsoluteStartTime();
        }

        public override int GetAbsoluteEndTime()
        {
            if (interactable == false)
            {
                return absoluteEndTime;
            }

            return base.GetAbsoluteEndTime();
        }

        public override bool IsInsideInterval(int time)
        {
            if (interactable == false)
            {
                return time >= absoluteStartTime && time <= absoluteEndTime;
            }

            return base.IsInsideInterval(time);
        }

        #region debug

        public override string GetDescriptiveCommandName()
        {
            return TextManager.Translate("MOVE_COMMAND_NAME");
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

            // Move and rotation values are appended only for enabled components.
            prettyString += "interactable= " + interactable.ToString();
            if (moveEnabled)
                prettyString += ", startPos= " + startPos.ToString() + ", endPos= " + endPos.ToString();
            if (rotationEnabled)
                prettyString += ", startEulers= " + startEulers.ToString() + ", rotationAxis= " + rotationAxis.ToString() + ", endAngleDegree=" + endAngleDegree.ToString();

            prettyString += ", highlight= " + highlight;
            return prettyString;
        }

        #endregion
    }
}
