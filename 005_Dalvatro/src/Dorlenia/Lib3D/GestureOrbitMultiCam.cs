/*
 * Drives a camera that circles a pivot point using touch gestures, keypad keys and the mouse
 * wheel, and eases it between requested poses. The InputManager handlers only set flags and the
 * latest deltas. LateUpdate reads them each frame to change yaw, pitch, distance or the pivot,
 * then places the camera distance units back from targetPos along its rotation. Each public setter
 * wraps its change in BeginInterpolation and EndInterpolation, which capture the pose before and
 * after the change. LateUpdate blends between those two poses while switching is true and ignores
 * all input until the blend ends.
 */
using UnityEngine;
using Dorlenia.Lib3D;

namespace Dorlenia.Lib3D
{
    /// <summary>
    /// DEPRECATED use <see cref="OrbitCamStatus"/> instead
    /// </summary> 
    [System.Obsolete("DONT use this, use OrbitCamStatus instead")]
    [ExecuteInEditMode]
    public class GestureOrbitMultiCam : MonoBehaviour
    {
        public enum Mode { Orbit, TopView };
        public enum ZoomLevel { Default, Detail, Panoramic };

        /// <summary>
        /// Only the main camera subscribes to gesture events and reads keypad and wheel zoom; other
        /// instances move only through the public setters.
        /// </summary>
        public bool isMainCam=true;

        // settings
        public float distance = 30f;
        public float pitch = 30f;
        public float yaw = 180f;

        /// <summary>
        /// Read once in Start, which sets invertFactor to -1 when this is true; changing it later
        /// has no effect on rotation.
        /// </summary>
        public bool invertRotation = true; //rotate on the opposite direction
        private float invertFactor = 1f;

        // camera constraints
        public float minDistance = 1f;
        public float maxDistance = 100f;
        public float minPitch = -30f;
        public float maxPitch = 80f;

        public float rotateSpeed = 100f;
        public float zoomSpeed = 30f;
        public float dragSpeed = 30f;

        /// <summary>
        /// Static, so it blocks orbit rotation for every instance at once; each instance's Start
        /// clears it again.
        /// </summary>
        public static bool lockRotation;

        /// <summary>
        /// Gesture state written by the input handlers and consumed in LateUpdate: moveXY holds the
        /// last swipe delta times 100, and moveZ holds the pinch ratio.
        /// </summary>
        private bool movingXY = false;
        private bool movingZ = false;
        private Vector2 moveXY = Vector2.zero;
        private float moveZ = 0f;
        /// <summary>
        /// Distance when the pinch began; zoom is computed against it, so the change does not
        /// compound from frame to frame.
        /// </summary>
        private float origDist = 30f;

        private bool translate = false;
        private Vector2 translateAmount = Vector2.zero;

        private Mode mode;

        private const float DEFAULT_SWITCH_DURATION = 0.5f;
        private bool switching = false;
        private float switchDuration = DEFAULT_SWITCH_DURATION;
        private float time = 0f;

        /// <summary>
        /// Start and end pose of the current eased transition, filled by BeginInterpolation and
        /// EndInterpolation respectively.
        /// </summary>
        private Vector3 startPos, endPos;
        private Quaternion startRot, endRot;
        private float startDist, endDist;
        private Vector3 curPos;
        private float curDist;

        public Vector3 targetPos;

        private void Awake()
        {
            // Captures the inspector values as the pose ResetPos returns to, before any input or
            // setter changes them.
            SaveInitialPos();
        }

        // Use this for initialization
        void Start()
        {
            lockRotation = false;
            if (this.isMainCam)
            {
                InputManager inputMgr = SingleAccessPoint<InputManager>.instance;
                // OnDestroy removes the same nine handlers, but it skips this when the
                // InputManager is no longer valid.
                inputMgr.swipeBegin += OnStrafeBegin;
                inputMgr.swipeMove += OnStrafeMove;
                inputMgr.swipeEnd += OnStrafeEnd;
                inputMgr.pinchBegin += OnPinchBegin;
                inputMgr.pinchMove += OnPinchMove;
                inputMgr.pinchEnd += OnPinchEnd;
                inputMgr.dragBegin += OnDragBegin;
                inputMgr.dragMove += OnDragMove;
                inputMgr.dragEnd += OnDragEnd;
            }
            if (invertRotation)
            {
                invertFactor = -1f;
            }
        }

        void OnDestroy()
        {
            if (this.isMainCam && SingleAccessPoint<InputManager>.instanceIsValid)
            {
                InputManager inputMgr = SingleAccessPoint<InputManager>.instance;
                inputMgr.swipeBegin -= OnStrafeBegin;
                inputMgr.swipeMove -= OnStrafeMove;
                inputMgr.swipeEnd -= OnStrafeEnd;
                inputMgr.pinchBegin -= OnPinchBegin;
                inputMgr.pinchMove -= OnPinchMove;
                inputMgr.pinchEnd -= OnPinchEnd;
                inputMgr.dragBegin -= OnDragBegin;
                inputMgr.dragMove -= OnDragMove;
                inputMgr.dragEnd -= OnDragEnd;
            }
        }

        private void OnStrafeBegin(InputManager.SwipeData swipe)
        {
            if (swipe.begunOnUI)
                return;
            // In TopView a one-finger swipe pans the pivot like a drag instead of orbiting.
            if (mode == Mode.TopView)
            {
                OnDragBegin(swipe.startPos, swipe.begunOnUI);
                return;
            }
            movingXY = true;
            moveXY = Vector2.zero;
        }

        private void OnStrafeMove(InputManager.SwipeData swipe)
        {
            if (swipe.begunOnUI)
                return;
            if (mode == Mode.TopView)
            {
                OnDragMove(swipe);
                return;
            }
            // Stores the latest delta, not a sum. LateUpdate applies it every frame while movingXY
            // is true, so a swipe held still keeps rotating at the last speed.
            moveXY = 100f * swipe.deltaPos;
        }

        private void OnStrafeEnd(InputManager.SwipeData swipe)
        {
            if (swipe.begunOnUI)
                return;
            if (mode == Mode.TopView)
            {
                OnDragEnd();
                return;
            }
            movingXY = false;
            moveXY = Vector2.zero;
        }

        private void OnPinchBegin(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            movingZ = true;
            moveZ = 1f;
            origDist = distance;
        }

        private void OnPinchMove(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            // Mirrors the pinch scale around 1: spreading the fingers to scale 1.5 gives 0.5
            // (closer), and pinching to 0.5 gives 1.5 (farther).
            moveZ = 2f - pinch.scaleFactor;
        }

        private void OnPinchEnd(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            movingZ = false;
        }

        private void OnDragBegin(Vector2 pos, bool begunOnUI)
        {
            if (begunOnUI)
                return;
            translate = true;
            translateAmount = Vector2.zero;
        }

        private void OnDragMove(InputManager.SwipeData drag)
        {
            if (drag.begunOnUI)
                return;
            // Like moveXY, this holds only the latest delta and is applied every frame until
            // OnDragEnd clears it.
            translateAmount = drag.deltaPos;
        }

        private void OnDragEnd()
        {
            translate = false;
            translateAmount = Vector2.zero;
        }

        /// <summary>
        /// TopView looks straight down with yaw fixed at 0, and Orbit uses the current pitch and
        /// yaw; the transform's rotation is only the fallback for any other value.
        /// </summary>
        Quaternion CalcRotation(Mode mode)
        {
            Quaternion res = this.transform.rotation;
            switch (mode)
            {
                case Mode.Orbit:
                    res = Quaternion.Euler(pitch, yaw, 0);
                    break;
                case Mode.TopView:
                    res = Quaternion.Euler(90, 0, 0);
                    break;
            }
            return res;
        }

        /// <summary>
        /// Must run before the caller changes mode, targetPos or distance, so that the start pose
        /// shows the camera before the change; it also restarts time at 0.
        /// </summary>
        void BeginInterpolation()
        {
            startRot = this.transform.rotation;
            startPos = targetPos;
            startDist = distance;
            switching = true;
            time = 0f;
        }

        /// <summary>
        /// Runs after the changes, so the end rotation comes from the new mode and angles. A delay
        /// of zero or less snaps the transform at once and cancels the blend; a positive delay
        /// becomes the blend length in seconds.
        /// </summary>
        void EndInterpolation(float delay = DEFAULT_SWITCH_DURATION)
        {
            endRot = CalcRotation(mode);
            endPos = targetPos;
            endDist = distance;
            if (delay > 0f)
            {
                switchDuration = delay;
            }
            else
            {
                switching = false;
                this.transform.rotation = endRot;
                Vector3 vectDistance = new Vector3(0, 0, endDist);
                // The camera sits endDist units behind the pivot along its forward axis, so it
                // faces the pivot.
                Vector3 pos = endPos - endRot * vectDistance;
                this.transform.position = pos;
            }
        }

        /// <summary>
        /// With no other camera this falls back to ResetPos. Otherwise it copies the other camera's
        /// mode, pivot, distance and angles and eases to them.
        /// </summary>
        public void SetCameraPos(GestureOrbitMultiCam otherCam = null, float delay = DEFAULT_SWITCH_DURATION)
        {
            if (otherCam == null)
            {
                ResetPos(delay);
            }
            else
            {
                BeginInterpolation();
                this.mode = otherCam.mode;
                this.targetPos = otherCam.targetPos;
                this.distance = otherCam.distance;
                this.pitch = otherCam.pitch;
                this.yaw = otherCam.yaw;
                EndInterpolation(delay);
            }
        }

        public void SetPivot(Vector3 newPos, float delay = DEFAULT_SWITCH_DURATION)
        {
            BeginInterpolation();
            this.targetPos = newPos;
            EndInterpolation(delay);
        }

        public void IncludeBB(Bounds bb, float delay = DEFAULT_SWITCH_DURATION)
        {
            BeginInterpolation();
            // Gives the distance at which a sphere whose radius is half the box diagonal fits
            // Camera.main's vertical field of view: a diagonal of 10 with a 60° field gives 5 /
            // tan 30° ≈ 8.66.
            this.distance = bb.size.magnitude * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            this.targetPos = bb.center;
            EndInterpolation(delay);
        }

        public void SetMode(Mode newMode, Vector3 newPivot, ZoomLevel zoom = ZoomLevel.Default, float delay = DEFAULT_SWITCH_DURATION)
        {
            // Only a mode change is eased. If the mode is already newMode, the pivot is set
            // directly and the call below changes nothing, so the camera jumps to the pivot on the
            // next LateUpdate.
            if (newMode != this.mode)
            {
                BeginInterpolation();
                this.targetPos = newPivot;
                this.mode = newMode;
                EndInterpolation(delay);
                return;
            }
            this.targetPos = newPivot;
            SetMode(newMode, zoom, delay);
        }

        public void SetMode(Mode newMode, ZoomLevel zoom = ZoomLevel.Default, float delay = DEFAULT_SWITCH_DURATION)
        {
            if (newMode != this.mode)
            {
                BeginInterpolation();
                this.mode = newMode;
                EndInterpolation(delay);
            }
        }

        public Mode GetMode()
        {
            return this.mode;
        }

        /// <summary>
        /// Wraps the angle into -180..180 before clamping, so 200 becomes -160 and then, with
        /// limits -30..80, becomes -30.
        /// </summary>
        static float ClampAngle(float angle, float min, float max)
        {
            while (angle < -180)
                angle += 360;
            while (angle > 180)
                angle -= 360;
            return Mathf.Clamp(angle, min, max);
        }

        //for initial pos restore
        float distance0 = 0f, pitch0 = 0f, yaw0 = 0f;
        Vector3 targetPos0 = Vector3.zero;

        public void SaveInitialPos()
        {
            distance0 = distance;
            pitch0 = pitch;
            yaw0 = yaw;
            targetPos0 = targetPos;
        }

        public void ResetPos(float delay = DEFAULT_SWITCH_DURATION)
        {
            BeginInterpolation();
            this.distance = distance0;
            this.pitch = pitch0;
            this.yaw = yaw0;
            this.targetPos = targetPos0;
            EndInterpolation(delay);
        }

        /// <summary>
        /// Like ResetPos, but the distance is fitted to bbSize with the same formula as IncludeBB,
        /// and it never drops below the saved initial distance.
        /// </summary>
        public void ResetBBPos(float bbSize, float delay = DEFAULT_SWITCH_DURATION)
        {
            BeginInterpolation();
            this.distance = bbSize * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
            if (this.distance < distance0)
                this.distance = distance0;
            this.pitch = pitch0;
            this.yaw = yaw0;
            this.targetPos = targetPos0;
            EndInterpolation(delay);
        }

        // Update is called once per frame
        void LateUpdate()
        {
            Vector3 vectDistance = new Vector3(0, 0, distance);
            if (switching)
            {
                // time is the blend fraction, and dividing by switchDuration makes it reach 1
                // after that many seconds; SmoothStep then eases both the start and the end.
                time += Time.deltaTime / switchDuration;

                float k = Mathf.SmoothStep(0f, 1f, time);

                // The last frame builds the position from targetPos and the current distance
                // rather than the lerped values, so the camera lands on the end pose.
                if (time >= 1f)
                {
                    switching = false;

                    this.transform.rotation = endRot;
                    Vector3 pos = targetPos - endRot * vectDistance;
                    this.transform.position = pos;
                    return;
                }
                else
                {
                    this.transform.rotation = Quaternion.Lerp(startRot, endRot, k);
                    curPos = Vector3.Lerp(startPos, endPos, k);
                    curDist = Mathf.Lerp(startDist, endDist, k);
                    vectDistance = new Vector3(0, 0, curDist);
                    Vector3 pos = curPos - this.transform.rotation * vectDistance;
                    this.transform.position = pos;
                }
            }
            else
            {

                if (mode == Mode.Orbit)
                {
                    // A horizontal swipe changes yaw and a vertical swipe changes pitch, in
                    // degrees per second scaled by rotateSpeed; only pitch is limited.
                    if (movingXY && !lockRotation)
                    {
                        yaw -= moveXY.x * rotateSpeed * invertFactor * Time.deltaTime;
                        pitch += moveXY.y * rotateSpeed * invertFactor * Time.deltaTime;

                        pitch = ClampAngle(pitch, minPitch, maxPitch);
                    }
                }
                Quaternion rotation = CalcRotation(mode);

                if (movingZ)
                {
                    // zoomSpeed exaggerates the pinch. With moveZ 0.5, zoomSpeed 30 and origDist
                    // 30, factor is 0.85 and distance is 0.5 × 0.85 × 30 = 12.75; moveZ 1.5 gives
                    // 51.75. Both results are then clamped.
                    float factor = (moveZ - 1f) * (zoomSpeed / 100f) + 1f;
                    distance = moveZ * factor * origDist;
                    distance = Mathf.Clamp(distance, minDistance, maxDistance);
                }

                if (isMainCam)
                {
                    if (Input.GetKey(KeyCode.KeypadMinus))
                    {
                        // At the default zoomSpeed of 30, the keypad zooms 5 units per second.
                        distance -= Time.deltaTime * 5 * zoomSpeed / 30;
                        distance = Mathf.Clamp(distance, minDistance, maxDistance);
                    }
                    else if (Input.GetKey(KeyCode.KeypadPlus))
                    {
                        distance += Time.deltaTime * 5 * zoomSpeed / 30;
                        distance = Mathf.Clamp(distance, minDistance, maxDistance);
                    }
                    // Wheel zoom is ignored while the cursor is outside the game view.
                    if (Input.mousePosition.x >= 0f && Input.mousePosition.y >= 0f && Input.mousePosition.x <= Screen.width && Input.mousePosition.y <= Screen.height)
                    {
                        float val = Input.GetAxis("Mouse ScrollWheel");
                        if (val != 0f)
                        {
                            distance -= val * zoomSpeed / 30f;
                            distance = Mathf.Clamp(distance, minDistance, maxDistance);
                        }
                    }
                }

                if (translate)
                {
                    // Panning moves the pivot along the camera's own right and up axes, opposite
                    // to the finger.
                    targetPos -= translateAmount.x * this.transform.right * dragSpeed;
                    targetPos -= translateAmount.y * this.transform.up * dragSpeed;
                }
                Vector3 position = targetPos - rotation * vectDistance;

                // Writes local values, so the pose is relative to the parent transform.
                this.transform.localRotation = rotation;
                this.transform.localPosition = position;
            }
        }
    }
}
