/*
 * Shows an arrow indicator on an object while the playback time is inside the command's range,
 * creating and destroying it through the ArrowManager singleton. Init links the arrow to a
 * MoveCommand on the same object. SetFromMoveCommand turns that command's motion into
 * orientations, which SetArrowTransform then applies under the object or under a world root.
 */
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dalvatro;
using Dorlenia.ExtendVector;

public class ArrowCommand : BaseCommand {
    public enum ArrowType : int {
        /// <summary>
        /// Single unicono arrow
        /// </summary>
        STRAIGHT,
        /// <summary>
        /// A rounded arrow that follow the motion
        /// </summary>
        ROTATION
    }

    /// <summary>
    /// Follows the XmlSerializer ShouldSerialize convention, so pos is written only when it is not
    /// approximately zero.
    /// </summary>
    public bool ShouldSerializepos() {
        return !pos.Approximately(Vector3.zero);
    }

    public bool ShouldSerializeeulers() {
        return !eulers.Approximately(Vector3.zero);
    }

    public Vector3 pos;

    [DefaultValue(ArrowType.ROTATION)]
    public ArrowType arrowType = ArrowType.ROTATION;
    [DefaultValue(true)]
    public bool alwaysVisible = true;
    public Vector3 eulers = Vector3.zero;
    [DefaultValue(1.0f)]
    public float size = 1f;
    [DefaultValue(true)]
    public bool child = true;

    Vector3 twistAxis;
    Vector3 worldTwistAxis;

    Quaternion worldOrientation;
    Quaternion localOrientation;

    GameObject arrow;

    /// <summary>
    /// World position the object had at the start of its move; when set, a non-child arrow is
    /// anchored here instead of at the object's current position.
    /// </summary>
    Vector3? parentStartWorldPos = null;

    [System.Xml.Serialization.XmlIgnore]
    public MoveCommand moveCommand { get; private set; }


    public override TimelineExecutionMode GetExecutionMode() {
        return TimelineExecutionMode.ALWAYS;
    }

    /// <summary>
    /// With applyAtEnd, the move command is put at its start position first and at its end position
    /// last. The axis, the rotation and the returned position are therefore all read from the start
    /// pose.
    /// </summary>
    Vector3 SetFromMoveCommand(MoveCommand moveCommand, bool applyAtEnd, ObjectSystemFacade objSystem = null) {
        this.moveCommand = moveCommand;
        if (moveCommand == null) {
            return objectID.gameObject.transform.position;
        }
        
        if (applyAtEnd) {
            moveCommand.SetStartPosition(objSystem);
        }

        Vector3 origPos = objectID.gameObject.transform.position;

        twistAxis = Vector3.forward;

        if (moveCommand.interactable) {
            switch (moveCommand.interactionType) {
                case MoveCommand.InteractionType.MOVE:
                    // Example: startPos (0,0,0) and endPos (0,0,2) give the axis (0,0,1).
                    twistAxis =  (moveCommand.endPos - moveCommand.startPos).normalized;
                    break;
                case MoveCommand.InteractionType.ROTATE:
                    // A negative end angle flips the axis, so the arrow points in the direction of
                    // the turn.
                    if (moveCommand.endAngleDegree >= 0) {
                        twistAxis = moveCommand.rotationAxis;
                    } else {
                        twistAxis = -moveCommand.rotationAxis;;
                    }
                    break;
                default:
                    Debug.LogError($"unsupported interaction type {moveCommand.interactionType}");
                    break;
            }
        } else {
            if (moveCommand.moveEnabled) {
                twistAxis = (moveCommand.endPos - moveCommand.startPos).normalized;
            } else if (moveCommand.hasRotation) {
                if (moveCommand.endAngleDegree >= 0) {
                    twistAxis = moveCommand.rotationAxis;
                } else {
                    twistAxis = -moveCommand.rotationAxis;
                }
            }
        }

        // The axis is given in the parent's space, so the object must have a parent transform.
        worldTwistAxis = objectID.gameObject.transform.parent.TransformDirection(twistAxis).normalized;

        // adjust orientation towards the camera
        float upDot = Vector3.Dot(worldTwistAxis, Vector3.up);
        float dirDot = Vector3.Dot(worldTwistAxis, Vector3.back);
        // Picks as the up hint whichever of world up and world back is less aligned with the axis.
        // Example: the axis (0,1,0) gives upDot 1 and dirDot 0, so back is used.
        Vector3 upDir = Mathf.Abs(upDot) < Mathf.Abs(dirDot) ? Vector3.up: Vector3.back;
            
        Quaternion twistAxisRoll = Quaternion.Euler(0, 0, eulers.z);
        worldOrientation = Quaternion.LookRotation(worldTwistAxis, upDir) * twistAxisRoll;
        // The local orientation cancels the object's current rotation, so a child arrow keeps the
        // same world orientation.
        localOrientation = Quaternion.Inverse(objectID.gameObject.transform.rotation) * worldOrientation;

        if (applyAtEnd) {
            moveCommand.SetEndPosition(objSystem);
        }

        return origPos;
    }

    /// <summary>
    /// Sets arrow transform.
    /// </summary>
    /// <param name="arrow">The generated arrow object.</param>
    /// <param name="worldRoot">The parent walk collider when this command is not child of the object.</param>
    public void SetArrowTransform(Transform arrow, Transform worldRoot) {
        Transform objT = objectID.gameObject.transform;
        if (child) {
            arrow.parent = objT;
            // As a child, pos is an offset in the object's local space, and the scale is derived
            // from the object's lossy scale times size.
            arrow.localPosition = pos;
            arrow.localRotation = localOrientation;
            arrow.localScale = objT.lossyScale.Invert() * size;
        } else {
            arrow.parent = worldRoot;
            // Otherwise pos is a world offset from the captured start position, or from the
            // object's current position when none was captured.
            if (parentStartWorldPos.HasValue) {
                arrow.position = parentStartWorldPos.Value + pos;
            } else {
                arrow.position = objT.position + pos;
            }
            arrow.rotation = worldOrientation;
            arrow.localScale = Vector3.one * size;
        }

    }

    public override void Init(DorleniaStep step) {
        base.Init(step);
        // Takes the first command whose exact type is MoveCommand, on the same object, with a
        // range inside the step interval; the field stays null when none matches.
        moveCommand = step.commands.FirstOrDefault(x => x.GetType() == typeof(MoveCommand) &&
                                                     objectID.IsSameObjectAs(x.objectID) &&
                                                     RangeIsInsideLocalStepInterval(x.startTime, x.endTime)) as MoveCommand;
    }

    public override bool GoToTime(int time, float frac) {
        if (!objectID?.gameObject) {
            SingleTimeWarning(objectID == null ? "missing gameobject" : "missing gameobject " + objectID.modelGuid + " mesh= " + objectID.meshId);
            return false;
        }

        if (!SingleAccessPoint<ArrowManager>.instanceIsValid) {
            return false;
        }

        if (time >= absoluteEndTime) {
            DestroyArrow();
        } else if (time < absoluteStartTime) {
            DestroyArrow();
        } else {
            // Example: with alwaysVisible false, a disabled move interaction hides the arrow,
            // while an enabled one keeps it until the move's lerpValue is exactly 1.
            bool alwaysOn = alwaysVisible || animation.objectSystem.moveInteractionEnabled;

            // make this arrow disappear after the motion has terminated. 
            if (moveCommand != null && animation.objectSystem.moveInteractionEnabled && !alwaysVisible && moveCommand.lerpValue == 1) {
                alwaysOn = false;
            }

            if (alwaysOn) {
                CreateArrow(moveCommand);
            } else {
                DestroyArrow();
            }
        }

        // it never requires interaction of dorlenia for testing collision with player.
        return false;
    }

    public GameObject CreateArrow(MoveCommand moveCommand, bool forceUpdate = false, ObjectSystemFacade objSystem = null) {

        // A forced update needs a move command to rebind to; without one, the method logs an error
        // and returns null.
        if (moveCommand == null && forceUpdate) {
            Debug.LogError("CreateArrow called with moveCommand null");
            return null;
        }

        if (forceUpdate) {
            objectID = new ObjectID(moveCommand.objectID);
            objectID.Init(animation);
            
            if (moveCommand != null) {
                ArrowType prevType = arrowType;
                switch (moveCommand.interactionType) {
                    case MoveCommand.InteractionType.MOVE:
                        // Move interactions get a straight arrow; every other interaction type
                        // gets the rotation arrow.
                        arrowType = ArrowType.STRAIGHT;
                        break;
                    case MoveCommand.InteractionType.ROTATE:
                        arrowType = ArrowType.ROTATION;
                        break;
                    default:
                        arrowType = ArrowType.ROTATION;
                        break;
                }

                if (arrow != null && prevType != arrowType) {
                    // A change of type destroys the current arrow, so the code below rebuilds it
                    // with the new shape.
                    DestroyArrow();
                }
            }
        }
        // This is cleared on every call, so without a move command a non-child arrow sits at the
        // object's current position.
        parentStartWorldPos = null;

        if (arrow == null) { // update rendering when changing from tool to command
            if (moveCommand != null) {
                parentStartWorldPos = SetFromMoveCommand(moveCommand, forceUpdate, objSystem);
            } else {
                localOrientation = Quaternion.Euler(eulers);
                worldOrientation = (objectID.gameObject.transform.rotation * localOrientation);
            }
            arrow = SingleAccessPoint<ArrowManager>.instance.CreateArrow(this);
        } else if (forceUpdate) {   // update positions
            if (moveCommand != null) {
                parentStartWorldPos = SetFromMoveCommand(moveCommand, forceUpdate, objSystem);
            } else {
                localOrientation = Quaternion.Euler(eulers);
                worldOrientation = (objectID.gameObject.transform.rotation * localOrientation);
            }
            SetArrowTransform(arrow.transform, SingleAccessPoint<ArrowManager>.instance.arrowsParent);
        }

        return arrow;
    }

    public void DestroyArrow() {
        if (arrow != null) {
            SingleAccessPoint<ArrowManager>.instance.DestroyArrow(this);
            arrow = null;
        }
    }

    public override bool CanProceedWhileInteracting() {
        return true;
    }

    public override string GetDescriptiveCommandName() {
        return TextManager.Translate("ARROW_COMMAND_NAME");
    }

    public override string GetDescriptiveCommandParams() {
        // Names the move command's object rather than the arrow's own objectID, and falls back to
        // the placeholder when either is missing.
        if (moveCommand?.objectID == null) {
            return TextManager.Translate("NOOBJECT_COMMAND_PARAM");
        } else {
            return moveCommand.objectID.GetDescriptiveName();
        }
    }

    public override string PrettyFormatString() {
        return base.PrettyFormatString() + $"pos= {pos.ToString("F3")}, eulers= {eulers.ToString("F4")}," +
            $"\nindicatorType= {arrowType}, alwaysVisible= {alwaysVisible}, local= {child}, size= {size:F2}";
    }

    void ResetGizmos() {
    }
}
