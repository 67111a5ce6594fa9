/*
 * Makes a scene object follow drag input for the current MoveCommand: it either slides the object
 * along a world-space track between two points or turns it about an axis, and turns each pointer
 * or hand position into a parametric value that the command applies. InitDrag loads a command and
 * highlights the object. Desktop swipe events or VR hand updates then set up a projection plane
 * through InitDragOperation, Init2DProjectionPlane or Init3DProjectionPlane, and the update
 * methods pass positions through ApplyParametricPosition. In multiplayer a lock lets one actor own
 * the drag: RequestLock asks for it, SmartLockObject or LockObject record the owner, and throttled
 * value messages plus UnlockObject keep the other clients in step. Button-mode commands skip
 * dragging and animate the value from 0 to 1 inside ManualUpdate, which also refreshes the
 * highlight once after each InitDrag.
 */
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;

namespace Dalvatro
{
    // base classs
    // each child class of this one must be related with a specific draggable object
    public class DraggableObject : MonoBehaviour
    {
        /// <summary>
        /// World-space ends of the track, converted from the command's parent-local start and end
        /// positions in InitDrag; the inverse lerps in this class give 0 at trackStart and 1 at
        /// trackEnd.
        /// </summary>
        public Vector3 trackStart { get; private set; }
        public Vector3 trackEnd { get; private set; }
        public MoveCommand moveCommand { get; private set; }
        protected ObjectSystemFacade objectSystem { get; private set; }
        /// <summary>
        /// Set by InitDrag so the next ManualUpdate picks and applies the right highlight once,
        /// then cleared.
        /// </summary>
        protected bool dragJustEnabled = false;
        /// <summary>
        /// Highlight currently applied; null means no overlay. SetHighLightColor reads .Value, so
        /// this must be set before that call.
        /// </summary>
        protected Color? overlayColor = null;
        protected bool overlayBlinks = false;

        //for horizontal drag controller
        protected Vector3 startHitPoint;
        /// <summary>
        /// Plane that pointer or hand rays are cast onto while dragging; for MOVE it contains the
        /// track direction, for ROTATE it is perpendicular to the rotation axis.
        /// </summary>
        protected Plane hitPlane;
        /// <summary>
        /// Object position when the current drag began; MOVE adds the projected pointer
        /// displacement to it.
        /// </summary>
        protected Vector3 startWorldPos;
        /// <summary>
        /// Latest ray hit on hitPlane, written by the input handlers before the rotation update
        /// reads it.
        /// </summary>
        protected Vector3 hitPointOnPlane;

        //for rotation
        Vector3 worldRotationAxis;
        /// <summary>
        /// Where the line through the object's position along the rotation axis crosses hitPlane;
        /// angles are measured around this point.
        /// </summary>
        Vector3 rotationCenterOnPlane;
        /// <summary>
        /// Object position when the rotation plane was last built, used to detect that the object
        /// has translated while rotating.
        /// </summary>
        Vector3 startWorldPivot;
        /// <summary>
        /// Total rotation in degrees when the current reference point or hand rotation was taken;
        /// new angles are this plus the measured offset.
        /// </summary>
        float startAngle;

        protected bool dragging = false;
        /// <summary>
        /// True while this object has disabled camera dragging, so that it knows to enable it
        /// again.
        /// </summary>
        protected bool cameraStopped = false;
        /// <summary>
        /// True from a sent lock request until an unlock, so RequestLock and RequestUnlock each
        /// send their message only once.
        /// </summary>
        bool locallyLocked = false;
        /// <summary>
        /// Real time of the last value message, used to throttle SendUpdatedDragValueIfNeeded.
        /// </summary>
        float lastSentTime;

        #region API

        /// <summary>
        /// Binds a new command and prepares the tracking state. If a drag is still running from the
        /// previous command, it carries over to the new command while the left button is held;
        /// otherwise it is dropped and the old command is unlocked. This must run before any update
        /// method, since they all read moveCommand, objectSystem and the track.
        /// </summary>
        public virtual void InitDrag(MoveCommand command)
        {
            ResetGizmos();

            // Kept so that a continued drag can tell what the previous command was and can unlock
            // under it.
            var oldMoveCommand = moveCommand;
            moveCommand = command;

            if (moveCommand.interactionType != MoveCommand.InteractionType.MOVE &&
                moveCommand.interactionType != MoveCommand.InteractionType.ROTATE)
            {
                Debug.LogWarning($"unsupported interaction type {moveCommand.interactionType} in procedure {moveCommand.animation.name}, command {moveCommand.uid}");
            }
            objectSystem = command.objectSystem;

            overlayColor = DragManager.instance.draggableColor;
            overlayBlinks = DragManager.instance.draggableBlinks;

            SetHighLightColor();
            dragJustEnabled = true;
            buttonAnimating = false;

            trackStart = transform.parent.TransformPoint(command.startPos);
            trackEnd = transform.parent.TransformPoint(command.endPos);

            // The sent-value record is reset so that any nonzero value for this command counts as
            // new, and DragManager may move the object to a position it has cached.
            if (DragManager.instance.allowsMultiplay)
            {
                lastSentValue = 0f;
                DragManager.instance.ApplyCachedPosition(this);
            }

            if (moveCommand.interactionType == MoveCommand.InteractionType.ROTATE)
            {
                // Taken from the parent's space and normalized, so that SignedAngle, the plane
                // normals and the dot products work with a unit vector.
                worldRotationAxis = transform.parent.TransformDirection(moveCommand.rotationAxis).normalized;
            }

            if (dragging)
            {
                if (Input.GetMouseButton(0))
                {
                    if (DragManager.instance.allowsMultiplay &&
                        ownerDragging == NO_OWNER)
                    {
                        RequestLock();
                    }

                    //continued interaction
                    if (oldMoveCommand != null && oldMoveCommand.interactionType == MoveCommand.InteractionType.MOVE)
                    {
                        switch (moveCommand.interactionType)
                        {
                            case MoveCommand.InteractionType.MOVE:
                                // The object may have moved since the drag began, so the original
                                // hit point is shifted by the same offset to keep the grab point
                                // fixed on the object. Example: hit (1,0,0) with the object at the
                                // origin, object now at (0.5,0,0), new start (1.5,0,0).
                                var startPos = startHitPoint - startWorldPos + transform.position;
                                InitDragOperation(startPos);
                                break;
                            case MoveCommand.InteractionType.ROTATE:
                                // A rotation needs its start point on the new plane perpendicular
                                // to the axis, so the ray is cast again.
                                InitDragOperation(startHitPoint, true);
                                break;
                            default:
                                Debug.LogWarning($"unsupported interaction type {moveCommand.interactionType} for continued interaction after a MOVE command");
                                InitDragOperation(startHitPoint);
                                break;
                        }
                    }
                    else
                    {
                        InitDragOperation(startHitPoint);
                    }
                }
                else
                {
                    // The button was released between commands, so the carried drag ends here.
                    dragging = false;
                    if (DragManager.instance.allowsMultiplay &&
                        thisUserDragging &&
                        oldMoveCommand != null)
                    {
                        Debug.LogWarning($"RequestUnlock called from InitDrag uid={oldMoveCommand.uid}");
                        RequestUnlock(oldMoveCommand);
                    }
                }
            }

            // A VR grab also carries over: with no owner it starts a VR drag, and if this client
            // already owns the lock the 3D setup reruns on the next hand update.
            if (objectSystem.IsObjectGrabbedInVR(gameObject))
            {
                if (ownerDragging == NO_OWNER)
                {
                    InitDragFromVr();
                }
                else if(thisUserDragging)
                {
                    //is locking from another message!
                    vrRequireInit = true;
                }
            }
        }
        /// <summary>
        /// Ends interaction with the current command. In multiplayer the owner can send its final
        /// cached value; camera dragging is restored if this object stopped it, and the overlay is
        /// removed. It neither releases the lock nor clears dragging.
        /// </summary>
        public virtual void StopDrag(bool sendValue)
        {
            if (DragManager.instanceIsValid && DragManager.instance.allowsMultiplay)
            {
                if (sendValue && thisUserDragging && isActiveAndEnabled)
                {
                    // Goes through the duplicate filter, so nothing is sent if this value equals
                    // the last one sent.
                    SendUpdatedDragValue(cachedLerpValue);
                }
            }

            if (cameraStopped)
            {
                objectSystem.PreventCameraDrag(false);
            }

            if (overlayColor != null)
            {
                overlayColor = null;
                gameObject.RemoveOverlayColor(true, true);
            }
            ResetGizmos();
        }
        /// <summary>
        /// Clears only the dragging flag; the camera, the lock and the highlight stay as they are.
        /// </summary>
        public void InterruptDrag()
        {
            dragging = false;
        }
        /// <summary>
        /// Undoes the input effects first, then releases the network lock if this client holds it.
        /// </summary>
        protected virtual void OnDestroy()
        {
            StopDrag(false);
            if (DragManager.instanceIsValid &&
                DragManager.instance.allowsMultiplay &&
                thisUserDragging)
            {
                RequestUnlock();
            }
        }
        #endregion

        #region Multiplayer
        /// <summary>
        /// Owner id that means nobody holds the drag lock.
        /// </summary>
        public static readonly int NO_OWNER = -1;
        /// <summary>
        /// Actor id of the player holding the drag lock, or NO_OWNER; changed only by the lock and
        /// unlock methods.
        /// </summary>
        [field: SerializeField, DisableInInspector] public int ownerDragging { get; private set; } = NO_OWNER;
        /// <summary>
        /// Both checks compare with the local actor id from objectSystem, so InitDrag must have set
        /// objectSystem first.
        /// </summary>
        public bool otherUserDragging { get { return ownerDragging != NO_OWNER && ownerDragging != objectSystem.GetLocalPlayerActorID(); } }
        public bool thisUserDragging { get { return ownerDragging != NO_OWNER && ownerDragging == objectSystem.GetLocalPlayerActorID(); } }

        //optimized for transform interpolation 
        //values: horizontal -> normalized value from 0 to 1
        //rotation -> degrees
        [field: SerializeField, DisableInInspector] public float cachedLerpValue { get; private set; }
        /// <summary>
        /// Last value passed to SendUpdateDragValue; an identical value is not sent again.
        /// </summary>
        protected float lastSentValue { get; private set; }

        protected void ShowDraggingColor()
        {
            overlayColor = DragManager.instance.draggingColor;
            overlayBlinks = DragManager.instance.draggingBlinks;
            SetHighLightColor();
        }

        /// <summary>
        /// Starts a pointer drag from a world hit point: it shows the dragging colour, blocks
        /// camera dragging and builds the projection plane for the command type. For MOVE the plane
        /// holds the track direction and whichever camera axis, up or right, is less aligned with
        /// it, so the cross product cannot vanish and the plane roughly faces the camera. Example:
        /// a track along the camera's right gives projectionX 1 and projectionY 0, so aux is camera
        /// up and the normal lies along the camera's forward axis.
        /// </summary>
        protected void InitDragOperation(Vector3 hitPoint, bool doRaycast = false)
        {
            ShowDraggingColor();
            objectSystem.PreventCameraDrag(true);
            cameraStopped = true;

            //horizontal shift
            if (moveCommand.interactionType == MoveCommand.InteractionType.MOVE)
            {
                var shiftDelta = (trackEnd - trackStart).normalized;
                float projectionY = Vector3.Dot(shiftDelta, Camera.main.transform.up);
                float projectionX = Vector3.Dot(shiftDelta, Camera.main.transform.right);

                Vector3 aux = (Mathf.Abs(projectionY) < Mathf.Abs(projectionX)) ? Camera.main.transform.up : Camera.main.transform.right;
                var normal = Vector3.Cross(shiftDelta, aux);

                startHitPoint = hitPoint;
                hitPlane = new Plane(normal.normalized, hitPoint);
                startWorldPos = transform.position;
            }
            else if (moveCommand.interactionType == MoveCommand.InteractionType.ROTATE)
            {
                Init2DProjectionPlane(hitPoint, doRaycast);
            }

            // On a resumed drag in multiplayer, the command's current value is applied and cached
            // so that the starting value can go out if this client owns the lock.
            if (dragging && DragManager.instance.allowsMultiplay)
            {
                cachedLerpValue = moveCommand.lerpValue;
                ApplyParametricPosition(cachedLerpValue);
                SendUpdatedDragValueIfNeeded();
            }
        }
        /// <summary>
        /// True when the VR hand is close enough to the rotation axis that its twist, not its
        /// position, drives the angle; chosen in Init3DProjectionPlane.
        /// </summary>
        public bool vrPivotalRotation { get; private set; }
        /// <summary>
        /// Begins a VR grab unless a button animation is running. The projection setup waits for
        /// the next UpdateRotationFrom3D through vrRequireInit, because only that method receives
        /// the hand pose.
        /// </summary>
        public void InitDragFromVr()
        {
            if (buttonAnimating)
            {
                return;
            }

            if (DragManager.instance.allowsMultiplay)
            {
                RequestLock();
            }

            ShowDraggingColor();

            vrRequireInit = true;
        }

        /// <summary>
        /// Ends a VR grab: it releases the lock in multiplayer and, if the command has not ended,
        /// returns to the draggable highlight.
        /// </summary>
        public void EndDragFromVr()
        {
            if (buttonAnimating)
            {
                return;
            }

            if (DragManager.instance.allowsMultiplay)
            {
                RequestUnlock();
            }

            if (moveCommand != null &&
                !moveCommand.InteractionEnded())
            {
                overlayColor = DragManager.instance.draggableColor;
                overlayBlinks = DragManager.instance.draggableBlinks;
                SetHighLightColor();
            }
        }

        /// <summary>
        /// Sets hitPlane perpendicular to the rotation axis through pos and records the reference
        /// point, the pivot and the starting angle for Update2DRotationFromProjection.
        /// </summary>
        void Init2DProjectionPlane(Vector3 pos, bool doRaycast = false)
        {
            hitPlane = new Plane(worldRotationAxis, pos);
            startHitPoint = pos;

            //performing raycast into the plane is useful for the initial spawn 
            if (doRaycast)
            {
                Ray ray;
                if (objectSystem.IsObjectGrabbedInVR(gameObject))
                {
                    // In VR the ray starts at the grabbing hand and runs along the axis, so it
                    // meets the plane at the hand's projection.
                    var hand = objectSystem.GetGrabbingHandPosition(gameObject);
                    ray = new Ray(hand, worldRotationAxis);
                }
                else
                {
                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                }

                // Plane.Raycast returns false with a negative distance when the plane lies behind
                // the ray origin, so this check also accepts those hits; only a parallel ray,
                // which gives 0, is rejected.
                if (hitPlane.Raycast(ray, out float enter) || enter != 0)
                {
                    startHitPoint = ray.GetPoint(enter);
                }
            }

            startWorldPivot = transform.position;
            startAngle = moveCommand.GetCurrentTotalRotation();

            // Casts along the axis from the object's position to find the pivot point on the
            // plane.
            var centerRay = new Ray(transform.position, worldRotationAxis);
            if (hitPlane.Raycast(centerRay, out float enter2) || enter2 != 0)
            {
                rotationCenterOnPlane = centerRay.GetPoint(enter2);
            }
        }
        /// <summary>
        /// Turns the current hit on the plane into a rotation. The signed angle between the start
        /// and current vectors from the pivot is added to startAngle, clamped between 0 and
        /// endAngleDegree, and divided by endAngleDegree to give 0 to 1. Example: endAngleDegree
        /// -120, startAngle -30 and a measured -30 give -60, a value of 0.5. hitPointOnPlane must
        /// be updated before the call.
        /// </summary>
        protected void Update2DRotationFromProjection(Ray ray)
        {
            var a = startHitPoint - rotationCenterOnPlane;
            var b = hitPointOnPlane - rotationCenterOnPlane;

            float totalAngle = Vector3.SignedAngle(a, b, worldRotationAxis);
            float newAngle = startAngle + totalAngle;
            if (moveCommand.endAngleDegree >= 0)
            {
                newAngle = Mathf.Clamp(newAngle, 0, moveCommand.endAngleDegree);
            }
            else
            {
                newAngle = Mathf.Clamp(newAngle, moveCommand.endAngleDegree, 0);
            }

            //critical section:
            //this few lines provide a smooth evolution of the different applied rotations
            //stabilizing the rotation is not enough to provide a good behaivour
            //the hand must be moved to continue, 
            //but observing the difference of the last position when the hand position change of the frame shows that gives good results
            if (Mathf.Abs(totalAngle) >= 90f)
            {
                // SignedAngle only reports -180 to 180, so once the pointer has swept 90 degrees
                // the reference moves to the current point and angle; later sweeps are measured
                // from there and never wrap.
                startAngle = newAngle; //moves the displacement axis to the new rotation
                startHitPoint = hitPointOnPlane; //rotation axis has changed
            }
            float relativeRotation = newAngle / moveCommand.endAngleDegree;
            //critial section end

            relativeRotation = ApplyParametricPosition(relativeRotation);

            // Reaching the end re-anchors the reference below, so reversing the pointer turns back
            // at once instead of first undoing the overshoot.
            var shouldContinue = relativeRotation == 1f;
            if (moveCommand.moveEnabled)
            {
                var delta = (transform.position - startWorldPivot);
                var deltaMagnitude = delta.sqrMagnitude;
                // A command that also translates the object moves the pivot. Once it has moved
                // further than the tolerance (compared squared, which skips a square root), or the
                // end is reached, the pivot, plane and reference point are rebuilt from the
                // current position and ray.
                if (shouldContinue || deltaMagnitude > objectSystem.prjectionPlaneTolerance * objectSystem.prjectionPlaneTolerance)
                {
                    startWorldPivot = transform.position;
                    // Recomputed from the value ApplyParametricPosition returned, so the reference
                    // matches what the command applied.
                    startAngle = relativeRotation * moveCommand.endAngleDegree;
                    rotationCenterOnPlane += delta;
                    hitPlane = new Plane(worldRotationAxis, rotationCenterOnPlane);
                    if (hitPlane.Raycast(ray, out var d) || d != 0)
                    {
                        startHitPoint = ray.GetPoint(d);
                    }
                }
            }
            else
            {
                if (shouldContinue)
                {
                    startAngle = moveCommand.endAngleDegree;
                    startHitPoint = hitPointOnPlane;
                }
            }

            if (DragManager.instance.allowsMultiplay)
            {
                SendUpdatedDragValueIfNeeded();
            }
        }

        /// <summary>
        /// Entry point for VR hand updates while the object is grabbed; ignored during a button
        /// animation. MOVE maps the grab position onto the track with an inverse lerp, and ROTATE
        /// takes the pivotal or the planar rotation path.
        /// </summary>
        public void UpdateStatusFrom3D(Vector3 handPos, Vector3 grabPos, Quaternion handRot)
        {
            //block animation if already running
            if (buttonAnimating)
            {
                return;
            }
            switch (moveCommand.interactionType)
            {
                case MoveCommand.InteractionType.MOVE:
                    var lerp = VectorUtility.InverseLerp(trackStart, trackEnd, grabPos);
                    ApplyParametricPosition(lerp);
                    if (DragManager.instance.allowsMultiplay)
                    {
                        SendUpdatedDragValueIfNeeded();
                    }
                    break;
                case MoveCommand.InteractionType.ROTATE:
                    UpdateRotationFrom3D(handPos, handRot);
                    break;
                default:
                    Debug.LogWarning($"unsupported interaction type {moveCommand.interactionType}");
                    break;
            }
        }
        /// <summary>
        /// Picks the VR rotation mode by the hand's distance from the axis line through the object.
        /// Within VrPivotalRotationTolerance the hand is treated as twisting the object in place,
        /// and its rotation about the axis is stored; further out, its position is projected onto a
        /// plane as with a mouse.
        /// </summary>
        private void Init3DProjectionPlane(Vector3 pos, Quaternion rot)
        {
            var axisCenter = VectorUtility.GetClosestPointOnLineByPointDirection(pos, transform.position, worldRotationAxis);
            var distanceFromAxis = (pos - axisCenter).magnitude;
            vrPivotalRotation = (distanceFromAxis < objectSystem.VrPivotalRotationTolerance);

            if (vrPivotalRotation) 
            {
                startHandRotation = rot.DecomposeOnAxis(worldRotationAxis);
                startAngle = moveCommand.GetCurrentTotalRotation();
            }
            else
            {
                Init2DProjectionPlane(pos);
            }
        }

        Quaternion startHandRotation;
        /// <summary>
        /// Runs the pending 3D setup once after a grab, then computes the angle from the hand's
        /// twist about the axis or from its projected position.
        /// </summary>
        void UpdateRotationFrom3D(Vector3 pos, Quaternion rot)
        {
            if (vrRequireInit)
            {
                Init3DProjectionPlane(pos, rot);
                vrRequireInit = false;
            }

            if (vrPivotalRotation)
            {
                var pivotRot = rot.DecomposeOnAxis(worldRotationAxis);
                // Rotation from the starting twist to the current one. ToAngleAxis gives a
                // non-negative angle with an axis, so the sign comes from whether that axis points
                // with or against worldRotationAxis.
                var diff = Quaternion.Inverse(startHandRotation) * pivotRot;
                float curTotalAngle;
                var curAxis = Vector3.zero;
                diff.ToAngleAxis(out curTotalAngle, out curAxis);
                if (Vector3.Dot(worldRotationAxis, curAxis) < 0)
                {
                    curTotalAngle = -curTotalAngle;
                }

                float newAngle = startAngle + curTotalAngle;
                if (moveCommand.endAngleDegree >= 0)
                {
                    newAngle = Mathf.Clamp(newAngle, 0, moveCommand.endAngleDegree);
                }
                else
                {
                    newAngle = Mathf.Clamp(newAngle, moveCommand.endAngleDegree, 0);
                }

                // The same 90 degree re-anchoring as in the 2D path, applied here to the hand
                // rotation.
                if (Mathf.Abs(curTotalAngle) >= 90f)
                {
                    startAngle = newAngle; //moves the displacement axis to the new rotation
                    startHandRotation = pivotRot; //rotation axis has changed
                }
                float relativeRotation = newAngle / moveCommand.endAngleDegree;

                relativeRotation = ApplyParametricPosition(relativeRotation);

                var shouldContinue = relativeRotation == 1f;
                if (shouldContinue)
                {
                    startAngle = moveCommand.endAngleDegree;
                    startHandRotation = pivotRot;
                }

                if (DragManager.instance.allowsMultiplay)
                {
                    SendUpdatedDragValueIfNeeded();
                }
            }
            else
            {
                // Planar VR mode: a ray from the hand along the axis gives the hand's projection
                // on the plane.
                var ray = new Ray(pos, worldRotationAxis);
                if (hitPlane.Raycast(ray, out var enter) || enter != 0)
                {
                    hitPointOnPlane = ray.GetPoint(enter);
                    Update2DRotationFromProjection(ray);
                }
            }
        }

        public virtual string GetProcedureID()
        {
            return "";
        }
        /// <summary>
        /// Transport hooks for subclasses. The base versions are empty, so unless they are
        /// overridden, lock, unlock and value updates change only local state.
        /// </summary>
        protected virtual void SendLockRequest()
        {

        }
        protected virtual void SendUnlockRequest(MoveCommand command)
        {

        }
        protected virtual void SendUpdateDragValue(float val)
        {

        }

        /// <summary>
        /// Sends one lock request per drag. ownerDragging is not set here; InitDragAfterLock,
        /// SmartLockObject or LockObject set it.
        /// </summary>
        public void RequestLock()
        {
            if (!locallyLocked)
            {
                locallyLocked = true;
                SendLockRequest();
            }
        }
        /// <summary>
        /// Unlocks under the given command, or the current one when null. The message goes out only
        /// if a lock was requested, but the owner is always cleared locally.
        /// </summary>
        public void RequestUnlock(MoveCommand command = null)
        {
            if (command == null)
            {
                command = moveCommand;
            }
            if (locallyLocked)
            {
                locallyLocked = false;
                SendUnlockRequest(command);
            }
            ownerDragging = NO_OWNER;
        }
        /// <summary>
        /// Throttles value messages while this client owns the lock. A value goes out once the
        /// interval from GetTransformUpdateTime has passed, or as soon as the value is exactly 1,
        /// so the final position is never held back; realtimeSinceStartup keeps the interval
        /// independent of time scale.
        /// </summary>
        public void SendUpdatedDragValueIfNeeded()
        {
            if (thisUserDragging)
            {
                var displacementEnded = cachedLerpValue == 1f;
                var timePassed = Time.realtimeSinceStartup - lastSentTime >= objectSystem.GetTransformUpdateTime();
                if (displacementEnded || timePassed)
                {
                    lastSentTime = Time.realtimeSinceStartup;
                    SendUpdatedDragValue(cachedLerpValue);
                }
            }
        }
        /// <summary>
        /// Skips a value equal to the last one sent.
        /// </summary>
        void SendUpdatedDragValue(float val)
        {
            if (val != lastSentValue)
            {
                lastSentValue = val;
                SendUpdateDragValue(val);
            }
        }

        #endregion

        #region Collaborative

        /// <summary>
        /// Makes the local player the owner, after which the update methods start sending values.
        /// </summary>
        public void InitDragAfterLock()
        {
            ownerDragging = objectSystem.GetLocalPlayerActorID();
        }

        /// <summary>
        /// Routes a lock grant: the local actor becomes owner directly, and any other actor locks
        /// this client out.
        /// </summary>
        public void SmartLockObject(int newOwnerId)
        {
            if (newOwnerId == objectSystem.GetLocalPlayerActorID())
            {
                InitDragAfterLock();
            }
            else
            {
                LockObject(newOwnerId);
            }
        }

        /// <summary>
        /// Marks another actor as owner. A local drag in progress is dropped and the camera
        /// released, so that two users never move the object at once, and the other-user highlight
        /// is shown.
        /// </summary>
        public void LockObject(int newOwnerId)
        {
            ownerDragging = newOwnerId;
            if (otherUserDragging)
            {
                //locally locked is true
                //but the owner is other user
                locallyLocked = false;
            }

            if (dragging)
            {
                //this happens, because the mouse or controller has dragged the object
                //but the locking information has arrived at time
                dragging = false;
                if (cameraStopped)
                {
                    objectSystem.PreventCameraDrag(false);
                }
                cameraStopped = false;
            }

            overlayColor = DragManager.instance.otherUserDraggingColor;
            overlayBlinks = DragManager.instance.otherUserBlinks;
            SetHighLightColor();
        }

        /// <summary>
        /// Clears ownership and the local lock, and optionally moves to the final value t. A t
        /// below 1 means the command is still open, so the draggable highlight returns.
        /// </summary>
        public void UnlockObject(float t, bool applyUpdate)
        {
            ownerDragging = NO_OWNER;
            locallyLocked = false;
            if (applyUpdate)
            {
                ApplyParametricPosition(t);
            }

            //important
            //if dragging stopped on the middle, highlight the move command
            if (t < 1)
            {
                overlayColor = DragManager.instance.draggableColor;
                overlayBlinks = DragManager.instance.draggableBlinks;
                SetHighLightColor();
            }
        }

        /// <summary>
        /// The single place where a value reaches the command; with no command the value passes
        /// through unchanged. The returned value is what the command applied, and in multiplayer it
        /// is cached for sending.
        /// </summary>
        public float ApplyParametricPosition(float t)
        {
            if (moveCommand == null)
            {
                return t;
            }

            t = moveCommand.ApplyParametricPosition(t);
            if (DragManager.instance.allowsMultiplay)
            {
                cachedLerpValue = t;
            }
            return t;
        }
        #endregion

        #region Highlighting
        private bool ValidateDraggablePart(GameObject obj)
        {
            //ingore the ghost object, it just have to cover all the draggable parts so there are needed some complex structure
            return obj.tag != GhostManager.GHOST_TAG;
        }

        /// <summary>
        /// Applies overlayColor to this object except ghost-tagged parts; needs overlayColor
        /// non-null, since .Value throws otherwise.
        /// </summary>
        protected void SetHighLightColor()
        {
            gameObject.SetOverlayColor(overlayColor.Value, true, true, ValidateDraggablePart, overlayBlinks);
        }

        #endregion

        #region Button mode
        bool buttonAnimating = false;
        float buttonAnimSpeedFactor = 0;
        /// <summary>
        /// Starts the press animation for moveOnClick commands: the value runs from 0 to 1 over
        /// endTime minus startTime seconds, advanced by AnimateButton from ManualUpdate. Example: a
        /// duration of 0.5 gives a speed factor of 2, about 30 frames at 60 fps. A zero or negative
        /// duration jumps straight to 1.
        /// </summary>
        public void StartButtonAnimation()
        {
            if (buttonAnimating)
            {
                return;
            }
            var duration = moveCommand.endTime - moveCommand.startTime;

            //avoid division by 0
            if (duration <= 0)
            {
                buttonAnimating = false;
                ApplyParametricPosition(1f);
                if (DragManager.instance.allowsMultiplay)
                {
                    SendUpdatedDragValueIfNeeded();
                }
                return;
            }
            buttonAnimating = true; //begins in the next frame
            buttonAnimSpeedFactor = 1f / duration;
            // AnimateButton adds to this cached value, so it is reset here even outside
            // multiplayer.
            cachedLerpValue = 0;
        }

        void AnimateButton()
        {
            if (otherUserDragging)
            {
                // previously the animation was started
                //but arrived a dragvalue message without the start
                //by a net error
                return;
            }
            // Scaled by frame time so that the duration holds at any frame rate; the animation
            // stops once the applied value reaches 1.
            cachedLerpValue = ApplyParametricPosition(cachedLerpValue + Time.deltaTime * buttonAnimSpeedFactor);
            if (cachedLerpValue >= 1f)
            {
                buttonAnimating = false;
            }
            if (DragManager.instance.allowsMultiplay)
            {
                SendUpdatedDragValueIfNeeded();
            }
        }

        #endregion

        /// <summary>
        /// Not a Unity message, so it runs only when called from outside. A running button
        /// animation takes the whole call. Otherwise the first call after InitDrag picks the
        /// highlight: dragging or draggable, overridden in multiplayer by the other-user colour or,
        /// for a VR grab, the dragging colour.
        /// </summary>
        public void ManualUpdate()
        {
            //update for button animation
            if (buttonAnimating)
            {
                AnimateButton();
                return;
            }

            if (dragJustEnabled)
            {
                if (dragging)
                {
                    overlayColor = DragManager.instance.draggingColor;
                    overlayBlinks = DragManager.instance.draggingBlinks;
                }
                else
                {
                    overlayColor = DragManager.instance.draggableColor;
                    overlayBlinks = DragManager.instance.draggableBlinks;
                }
                if (DragManager.instance.allowsMultiplay)
                {
                    if (otherUserDragging)
                    {
                        overlayColor = DragManager.instance.otherUserDraggingColor;
                        overlayBlinks = DragManager.instance.otherUserBlinks;
                    }
                    else if (objectSystem.IsObjectGrabbedInVR(gameObject))
                    {
                        overlayColor = DragManager.instance.draggingColor;
                        overlayBlinks = DragManager.instance.draggingBlinks;
                    }
                }

                SetHighLightColor();
                dragJustEnabled = false;
            }
        }

        bool vrRequireInit = false; //used for different setup in the same message, but after synchronizations

        /// <summary>
        /// Empty here; called at the start of InitDrag and at the end of StopDrag.
        /// </summary>
        protected void ResetGizmos()
        {
        }
    }

    //classes for dragging systems with different input devices
    //should be used mutually exclusive

    public class DraggableObjectDesktop : DraggableObject
    {
        /// <summary>
        /// Set between the press that starts a button click and its release; EndButtonClick fires
        /// the animation only while it is set.
        /// </summary>
        bool clicking = false;
        /// <summary>
        /// Subscribes to InputManager after the base setup: button commands listen only to click
        /// begin and end, drag commands to the swipe events as well. Each InitDrag needs a matching
        /// StopDrag, because repeated event subscriptions add up.
        /// </summary>
        public override void InitDrag(MoveCommand command)
        {
            base.InitDrag(command);
            clicking = false;
            if (command.moveOnClick)
            {
                SingleAccessPoint<InputManager>.instance.beginClickHit += OnClick;
                SingleAccessPoint<InputManager>.instance.endClick += OnEndClick;
            }
            else
            {
                SingleAccessPoint<InputManager>.instance.beginClickHit += OnClick;
                SingleAccessPoint<InputManager>.instance.endClick += OnEndClick;
                SingleAccessPoint<InputManager>.instance.swipeHitBegin += OnSwipeBegin;
                SingleAccessPoint<InputManager>.instance.swipeMove += OnSwipeMove;
                SingleAccessPoint<InputManager>.instance.swipeEnd += OnSwipeEnd;
            }
        }
        /// <summary>
        /// Removes the same handlers, choosing the set by moveCommand.moveOnClick, so the command
        /// must be the one InitDrag subscribed for. Skipped when InputManager.instanceIsValid is
        /// false.
        /// </summary>
        public override void StopDrag(bool sendValue)
        {
            base.StopDrag(sendValue);
            if (InputManager.instanceIsValid)
            {
                if (moveCommand.moveOnClick)
                {
                    SingleAccessPoint<InputManager>.instance.beginClickHit -= OnClick;
                    SingleAccessPoint<InputManager>.instance.endClick -= OnEndClick;
                }
                else
                {
                    SingleAccessPoint<InputManager>.instance.beginClickHit -= OnClick;
                    SingleAccessPoint<InputManager>.instance.endClick -= OnEndClick;
                    SingleAccessPoint<InputManager>.instance.swipeHitBegin -= OnSwipeBegin;
                    SingleAccessPoint<InputManager>.instance.swipeMove -= OnSwipeMove;
                    SingleAccessPoint<InputManager>.instance.swipeEnd -= OnSwipeEnd;
                }
            }
        }
        /// <summary>
        /// Begins a pointer drag if the hit collider belongs to this object, found as the nearest
        /// DraggableObject above it. In multiplayer a drag owned by another user is refused,
        /// otherwise a lock is requested. dragging is set before InitDragOperation, which checks it
        /// to sync the starting value.
        /// </summary>
        void StartDrag(GameObject hitObject, Vector3 hitPoint)
        {
            //avoid spurious messages
            if (dragging)
            {
                return;
            }
            if (hitObject == null)
            {
                return;
            }
            //check collider from the draggable gameobject
            var draggable = hitObject.GetComponentInParent<DraggableObject>();
            if (draggable == this)
            {
                if (DragManager.instance.allowsMultiplay)
                {
                    if (otherUserDragging)
                    {
                        //pepare for the broken parentships in future implementations
                        return;
                    }
                    RequestLock();
                }
                dragging = true;
                InitDragOperation(hitPoint);
            }
        }
        /// <summary>
        /// Releases the lock unless another user owns it, restores camera dragging and the
        /// draggable highlight, and clears dragging.
        /// </summary>
        void EndDrag()
        {
            if (DragManager.instance.allowsMultiplay && !otherUserDragging)
            {
                RequestUnlock();
            }
            if (cameraStopped)
            {
                objectSystem.PreventCameraDrag(false);
            }
            cameraStopped = false;
            if (dragging)
            {
                overlayColor = DragManager.instance.draggableColor;
                overlayBlinks = DragManager.instance.draggableBlinks;
                SetHighLightColor();
            }
            dragging = false;
        }
        /// <summary>
        /// Press handler, ignored when inactive, over UI or not the left button. Button commands
        /// start a click, the others a drag. A press can also begin a swipe, and the dragging guard
        /// makes the second start a no-op.
        /// </summary>
        void OnClick(InputManager.PosHitData data)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (data.begunOnUI)
            {
                return; //avoid dragging if over the UI
            }

            if (data.mouseId != 0)
            {
                return; //only left click allowed
            }

            if (moveCommand.moveOnClick)
            {
                StartButtonClick(data.hitData.collider?.gameObject);
            }
            else
            {
                StartDrag(data.hitData.collider?.gameObject, data.hitData.point);
            }
        }

        void OnSwipeBegin(InputManager.SwipeData swipe)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (swipe.begunOnUI)
            {
                return; //avoid dragging if over the UI
            }
            if (swipe.mouseId != 0)
            {
                return; //only left click allowed
            }
            StartDrag(swipe.startHitData.collider?.gameObject, swipe.startHitData.point);
        }
        /// <summary>
        /// Casts the mouse ray onto hitPlane on each move. For MOVE, the pointer's displacement
        /// since the start is projected onto the track, added to the start position and turned into
        /// a value. Example: track (0,0,0) to (2,0,0), object at the origin, start hit (0,0.5,0),
        /// current hit (1,0.7,0): the displacement (1,0.2,0) projects to (1,0,0), which gives 0.5.
        /// </summary>
        void OnSwipeMove(InputManager.SwipeData swipe)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (!dragging)
            {
                return;
            }
            if (swipe.mouseId != 0)
            {
                return; //only left click allowed
            }

            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (hitPlane.Raycast(ray, out var enter) || enter != 0)
            {
                // Reapplies the dragging colour if another path changed the highlight during the
                // drag.
                var col = gameObject.GetOverlayColor(true);
                var driggingColor = DragManager.instance.draggingColor;
                if (col != driggingColor)
                {
                    ShowDraggingColor();
                }

                hitPointOnPlane = ray.GetPoint(enter);
                float curT = 0;

                //horizontal shift
                if (moveCommand.interactionType == MoveCommand.InteractionType.MOVE)
                {
                    Vector3 newPos = Vector3.Project(hitPointOnPlane - startHitPoint, trackEnd - trackStart) + startWorldPos;
                    curT = VectorUtility.InverseLerp(trackStart, trackEnd, newPos);

                    curT = ApplyParametricPosition(curT);

                    if (DragManager.instance.allowsMultiplay)
                    {
                        SendUpdatedDragValueIfNeeded();
                    }
                }
                else if (moveCommand.interactionType == MoveCommand.InteractionType.ROTATE)
                {
                    Update2DRotationFromProjection(ray);
                }
            }
        }
        /// <summary>
        /// Applies the release position once more before ending, so the last swipe step is not
        /// lost.
        /// </summary>
        void OnSwipeEnd(InputManager.SwipeData swipe)
        {
            if (swipe.mouseId != 0)
            {
                return; //only left click allowed
            }
            if(!isActiveAndEnabled)
            {
                return;
            }
            if (dragging)
            {
                OnSwipeMove(swipe);
                EndDrag();
            }
        }
        /// <summary>
        /// Release handler: ends a button click or a drag, whichever this press started.
        /// </summary>
        void OnEndClick(Vector2 pos, bool begunOnUI)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (dragging)
            {
                if (moveCommand.moveOnClick)
                {
                    EndButtonClick();
                }
                else
                {
                    EndDrag();
                }
            }
        }

        /// <summary>
        /// Like StartDrag but for button commands: it claims the press and shows the dragging
        /// colour, without building a plane or stopping the camera.
        /// </summary>
        void StartButtonClick(GameObject hitObject)
        {
            if (hitObject == null)
            {
                return;
            }
            //avoid spurious messages
            if (dragging)
            {
                return;
            }
            //check collider from the draggable gameobject
            var draggable = hitObject.GetComponentInParent<DraggableObject>();
            if (draggable == this)
            {
                if (DragManager.instance.allowsMultiplay)
                {
                    if (otherUserDragging)
                    {
                        //pepare for the broken parentships in future implementations
                        return;
                    }
                    RequestLock();
                }
                dragging = true;
                clicking = true;
                ShowDraggingColor();
            }
        }
        void EndButtonClick()
        {
            //this is needed because the mouse pointer may go out of the gameobject before releasing click
            if (!clicking)
            {
                return;
            }
            clicking = false;

            StartButtonAnimation();
        }
    }
}
