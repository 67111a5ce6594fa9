using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia.UI;

namespace Dorlenia.Lib3D
{
    //===============================================================================
    /// <summary>
    /// Basic camera control using the following touchscreen gestures:
    /// single finger: orbit
    /// double finger drag: pan (translate on XY plane)
    /// pinch: zoom (translate on Z axis)
    /// </summary>
    /// Attach to the camera main object.
    [UnityEngine.AddComponentMenu("Dorlenia/Lib3D/Camera/Gesture Orbit Cam")]
    [ExecuteInEditMode]
    public class GestureOrbitCam : OrbitCamStatus
    {
        static bool _lockAnyCameraDrag = false;
        
        static bool dragging = false;
        
        /// <summary>
        /// If true, lock drag with mouse/swipe gesture.
        /// </summary>
        public static bool lockCameraDrag = false;
        /// <summary>
        /// If true, lock zoom with mouse/swipe gesture.
        /// </summary>
        public static bool lockCameraZoom = false;
        
        [Header("Movement blending")]
        /// <summary>
        /// Tweening animation duration (in seconds) when the camera mode is changed.
        /// </summary>
        public float switchDuration = 0.5f;
        
        //======================================
        [Space]
        /// <summary>
        /// If true the camera rotation is made in inverse direction of the swipe gesture.
        /// </summary>
        [Tooltip("If true the camera rotation is made in inverse direction of the swipe gesture")]
        public bool invertRotation = true;
        float invertFactor = 1;

        [Header("KEYBOARD MAPPING")]
        /// <summary>
        /// Lock camera drag and zoom in Topview mode.
        /// </summary>
        public bool lockDragInTopView = false;
        
        /// <summary>
        /// Enable camera navigation using arrow keys.
        /// (available only for desktop)
        /// </summary>
        [Tooltip("Enable camera navigation using arrow keys.\n(available only for desktop)")]
        public bool enableMoveWithKeys = false;
        
        //======================================
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera forward, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveForwardKeys = new List<KeyCode>() { KeyCode.W };
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera backward, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveBackwardKeys = new List<KeyCode>() { KeyCode.S };
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera left, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveLeftKeys = new List<KeyCode>() { KeyCode.A };
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera right, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveRightKeys = new List<KeyCode>() { KeyCode.D };
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera up, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveUpKeys = new List<KeyCode>() { KeyCode.E };
        /// <summary>
        /// List of <c>KeyCode</c> used to move the camera down, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> moveDownKeys = new List<KeyCode>() { KeyCode.Q };
        /// <summary>
        /// List of <c>KeyCode</c> used to rotate the camera up, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> rotateUpKeys = new List<KeyCode>() { KeyCode.UpArrow };
        /// <summary>
        /// List of <c>KeyCode</c> used to rotate the camera down, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> rotateDownKeys = new List<KeyCode>() { KeyCode.DownArrow };
        /// <summary>
        /// List of <c>KeyCode</c> used to rotate the camera left, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> rotateLeftKeys = new List<KeyCode>() { KeyCode.LeftArrow };
        /// <summary>
        /// List of <c>KeyCode</c> used to rotate the camera right, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> rotateRightKeys = new List<KeyCode>() { KeyCode.RightArrow };
        /// <summary>
        /// List of <c>KeyCode</c> used to zoom the camera in, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> zoomInKeys = new List<KeyCode>() { KeyCode.PageUp };
        /// <summary>
        /// List of <c>KeyCode</c> used to zoom the camera out, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> zoomOutKeys = new List<KeyCode>() { KeyCode.PageDown };
        
        //======================================
        [Header("MOUSE KEY MAPPINGS")]
        /// <summary>
        /// Enable key mappings.
        /// NOTE: require InputManager enableEmulation to be false to work properly.
        /// </summary>
        [Tooltip("Enable key mappings.\nNOTE: require InputManager enableEmulation to be false to work properly")]
        public bool enableKeyMappings = false;
        /// <summary>
        /// List of <c>KeyCode</c> used rotate the camera with the swipe gesture, if <c>enableKeyMappings</c> is true.
        /// </summary>
        public List<KeyCode> rotateKeys = new List<KeyCode>() { KeyCode.Mouse0 };
        /// <summary>
        /// List of <c>KeyCode</c> used translate the camera with the swipe gesture, if <c>enableKeyMappings</c> is true.
        /// </summary>
        public List<KeyCode> dragKeys = new List<KeyCode>() { KeyCode.Mouse1, KeyCode.LeftControl, KeyCode.RightControl };
        /// <summary>
        /// List of <c>KeyCode</c> used zoom the camera with the swipe gesture, if <c>enableKeyMappings</c> is true.
        /// </summary>
        public List<KeyCode> zoomKeys = new List<KeyCode>() { KeyCode.Mouse2, KeyCode.LeftAlt, KeyCode.RightAlt };
        
        //======================================
        [Header("TOUCH SCREEN MAPPINGS")]
        /// <summary>
        /// Which command is executed with a single finger drag.
        /// </summary>
        public TouchCommands singleFingerDrag = TouchCommands.ROTATE;
        
        /// <summary>
        /// Which command is executed with a double finger drag.
        /// </summary>
        public TouchCommands doubleFingerDrag = TouchCommands.TRANSLATE;
        
        /// <summary>
        /// Which command is executed with a triple finger drag.
        /// </summary>
        public TouchCommands tripleFingerDrag = TouchCommands.NONE;
        
        //======================================
        /// <summary>
        /// The list of possible camera movements. 
        /// </summary>
        public enum TouchCommands : int
        {
            NONE = 0,
            ROTATE = 1,
            TRANSLATE = 2,
        }
        
        //======================================
        [Header("SPEED")]
        /// <summary>
        /// List of <c>KeyCode</c> used to speed up the camera arrow key movement, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> fastKeys = new List<KeyCode>() { KeyCode.LeftShift, KeyCode.RightShift };
        /// <summary>
        /// List of <c>KeyCode</c> used to speed down the camera arrow key movement, if <c>enableMoveWithKeys</c> is true.
        /// </summary>
        public List<KeyCode> slowKeys = new List<KeyCode>() { KeyCode.LeftControl, KeyCode.RightControl };
        /// <summary>
        /// Arrow keys move speed, in meter/sec.
        /// </summary>
        [Tooltip("Arrow keys move speed, in meter/sec")]
        public float keyMoveSpeed = 1;
        /// <summary>
        /// Arrow keys rotation speed, in degree/sec.
        /// </summary>
        [Tooltip("Arrow keys rotation speed, in degree/sec")]
        public float keyRotateSpeed = 30;
        /// <summary>
        /// Multiplier for the movement when the slow move key is pressed.
        /// </summary>
        [Tooltip("Multiplier for the movement when the slow move key is pressed")]   
        public float slowMoveMultiplier = 0.2f;
        /// <summary>
        /// Multiplier for the movement when the fast move key is pressed.
        /// </summary>
        [Tooltip("Multiplier for the movement when the fast move key is pressed")]   
        public float fastMoveMultiplier = 5;

        [Space]
        /// <summary>
        /// Mouse rotation speed.
        /// </summary>
        public float rotateSpeed = 1.6f;
        /// <summary>
        /// Mouse Wheel Scroll speed
        /// </summary>
        public float zoomSpeed = 30;
        /// <summary>
        /// Drag speed, multiplied by distance if Proportional Drag is enabled.
        /// </summary>
        [Tooltip("Drag speed, multiplied by distance if Proportional Drag is enabled")]
        public float dragSpeed = 30;
        /// <summary>
        /// Drag speed is proportional to distance from pivot.
        /// </summary>  
        [Tooltip("Drag speed is proportional to distance from pivot")]   
        public bool proportionalDrag = false;

        /// <summary>
        /// Returns whether the camera is being moved. 
        /// </summary>
        public bool isMoving {get {return switching;}}
        /// <summary>
        /// Gets or sets whether the camera movement is locked with mouse/swipe gesture. 
        /// </summary>
        public static bool lockAnyCameraDrag
        {
            get{ return _lockAnyCameraDrag; }
            // Setting the lock cancels any swipe in progress on every instance, because both
            // fields are static.
            set{
                _lockAnyCameraDrag = value;
                if (_lockAnyCameraDrag == true)
                    dragging = false;
            }
        }

        bool movingXY = false;
        bool movingZ = false;
        Vector2 moveXY = Vector2.zero;
        float moveZ = 0;
        float origDist = 30;
        bool translate = false;
        Vector2 translateAmount = Vector2.zero;
        bool enableNoFlyZone = false;
        List<Bounds> noFlyZone = new List<Bounds>();

        bool rotateKeyPressed = true;
        bool dragKeyPressed = false;
        bool zoomKeyPressed = false;

        bool switching = false;
        float time = 0;
        Vector3 startPos;
        Vector3 endPos;
        Quaternion startRot;
        Quaternion endRot;
        float startDist;
        float endDist;

        Vector3 curPos;
        float curDist;
        bool halfReached = false;
        
        float distance0;
        float pitch0;
        float yaw0;
        Vector3 targetPos0;
        Mode mode0;
        
        /// Event invoked at the end of a cam switch animation.
        public event VoidEvent endAnimation;
        /// Event invoked at the 50% of a cam switch animation.
        public event VoidEvent halfAnimation;
        
        //==========================================
        void Awake ()
        {
            // These locks are static and shared by all instances, so each Awake resets them for
            // everyone.
            lockAnyCameraDrag = false;
            lockCameraDrag = false;
            lockCameraZoom = false;
        }
        
        //==========================================
        void Start()
        {
            //get full screen gestures
            if(!SingleAccessPoint<InputManager>.instanceIsValid)
                Debug.LogError("GestureOrbitCam need an InputManager object in the scene");
            
            SingleAccessPoint<InputManager>.instance.swipeBegin += OnStrafeBegin;
            SingleAccessPoint<InputManager>.instance.swipeMove += OnStrafeMove;
            SingleAccessPoint<InputManager>.instance.swipeEnd += OnStrafeEnd;
            SingleAccessPoint<InputManager>.instance.pinchBegin += OnPinchBegin;
            SingleAccessPoint<InputManager>.instance.pinchMove += OnPinchMove;
            SingleAccessPoint<InputManager>.instance.pinchEnd += OnPinchEnd;
            SingleAccessPoint<InputManager>.instance.dragBegin += OnDragBegin;
            SingleAccessPoint<InputManager>.instance.dragMove += OnDragMove;
            SingleAccessPoint<InputManager>.instance.dragEnd += OnDragEnd;
            SingleAccessPoint<InputManager>.instance.drag3Begin += OnDrag3Begin;
            SingleAccessPoint<InputManager>.instance.drag3Move += OnDrag3Move;
            SingleAccessPoint<InputManager>.instance.drag3End += OnDrag3End;
            
            // This is read only once, in Start, so changing invertRotation later has no effect.
            if (invertRotation)
                invertFactor = -1;

            // The pose at startup becomes the default returned to by ResetPos and by a null
            // SetCameraPos.
            SaveResetPos();
        }
        
        //==========================================
        void OnDestroy ()
        {
            if (SingleAccessPoint<InputManager>.instanceIsValid)
            {
                SingleAccessPoint<InputManager>.instance.swipeBegin -= OnStrafeBegin;
                SingleAccessPoint<InputManager>.instance.swipeMove -= OnStrafeMove;
                SingleAccessPoint<InputManager>.instance.swipeEnd -= OnStrafeEnd;
                SingleAccessPoint<InputManager>.instance.pinchBegin -= OnPinchBegin;
                SingleAccessPoint<InputManager>.instance.pinchMove -= OnPinchMove;
                SingleAccessPoint<InputManager>.instance.pinchEnd -= OnPinchEnd;
                SingleAccessPoint<InputManager>.instance.dragBegin -= OnDragBegin;
                SingleAccessPoint<InputManager>.instance.dragMove -= OnDragMove;
                SingleAccessPoint<InputManager>.instance.dragEnd -= OnDragEnd;
                SingleAccessPoint<InputManager>.instance.drag3Begin -= OnDrag3Begin;
                SingleAccessPoint<InputManager>.instance.drag3Move -= OnDrag3Move;
                SingleAccessPoint<InputManager>.instance.drag3End -= OnDrag3End;
            }
        }
        
        //==========================================
        void OnRotationBegin()
        {
            movingXY = true;
            moveXY = Vector2.zero;
        }
        
        //==========================================
        void OnRotationMove(Vector2 deltaPos)
        {
            // The swipe delta is multiplied by 100 before rotateSpeed is applied, so rotateSpeed
            // works in degrees per hundredth of a delta unit.
            moveXY = 100 * deltaPos;
        }
        
        //==========================================
        void OnRotationEnd()
        {
            movingXY = false;
            moveXY = Vector2.zero;
        }
        
        //==========================================
        void OnZoomBegin()
        {
            movingZ = true;
            moveZ = 1;
            // The distance is saved when the zoom begins, because the pinch scale is relative to
            // the start of the gesture.
            origDist = distance;
        }
        
        //==========================================
        void OnZoomMove(float scaleFactor)
        {
            // Turns the pinch scale into a distance ratio: spreading the fingers (scale > 1) gives
            // moveZ < 1, which moves the camera closer. Example: a scale of 1.25 gives 0.75.
            moveZ = 2 - scaleFactor;
        }
        
        //==========================================
        void OnZoomEnd()
        {
            movingZ = false;
        }

        //==========================================
        void OnTranslateBegin()
        {
            translate = true;
            translateAmount = Vector2.zero;
        }

        //==========================================
        void OnTranslateMove(Vector2 deltaPos)
        {
            translateAmount = deltaPos;
        }
        
        //==========================================
        void OnTranslateEnd()
        {
            translate = false;
            translateAmount = Vector2.zero;
        }

        //==========================================
        void OnStrafeBegin(InputManager.SwipeData swipe)
        {
            if (swipe.begunOnUI)
                return;
            
            if (lockAnyCameraDrag)
                return;
            
            dragging = true;

            // In TopView a single-finger swipe is handled by the two-finger handlers, so it runs
            // the doubleFingerDrag command instead of rotating.
            if (mode == Mode.TopView)
            {
                OnDragBegin(swipe.startPos, swipe.begunOnUI);
                return;
            }
            
            // The key state is sampled once when the swipe begins, and the matching command is
            // kept for the whole swipe even if keys change mid-swipe. When mappings are off,
            // rotation is the default.
            rotateKeyPressed = !enableKeyMappings || rotateKeys.Any(x => Input.GetKey(x));
            dragKeyPressed = enableKeyMappings && dragKeys.Any(x => Input.GetKey(x));
            zoomKeyPressed = enableKeyMappings && zoomKeys.Any(x => Input.GetKey(x));
            
            //by default, rotateKeyPressed is true
            if (rotateKeyPressed)   
                OnRotationBegin();
            else if (dragKeyPressed)
                OnTranslateBegin();
            else if (zoomKeyPressed)
                OnZoomBegin();
        }
        
        //==========================================
        void OnStrafeMove(InputManager.SwipeData swipe)
        {
            // dragging is static and is cleared when lockAnyCameraDrag is set, so setting the lock
            // mid-swipe drops any remaining move and end events.
            if (!dragging)
                return;
            if (swipe.begunOnUI)
                return;
            
            if (mode == Mode.TopView)
            {
                OnDragMove(swipe);
                return;
            }
            
            if (rotateKeyPressed)
                OnRotationMove(swipe.deltaPos);
            else if (dragKeyPressed)
                OnTranslateMove(swipe.deltaPos);
            else if (zoomKeyPressed)
            {
                // Only the sign of the dominant axis of the swipe is used, so a zoom swipe moves
                // at a fixed rate of ±zoomSpeed/30 per second whatever its length. Each move is
                // given to OnZoomMove as a pinch scale step around 1, relative to the current distance.
                float sign = Mathf.Abs(swipe.deltaPos.x) > Mathf.Abs(swipe.deltaPos.y) ? Mathf.Sign(swipe.deltaPos.x) : Mathf.Sign(swipe.deltaPos.y);
                origDist = distance;
                OnZoomMove(1 + sign * zoomSpeed / 30 * Time.deltaTime);
            }
        }
        
        //==========================================
        void OnStrafeEnd(InputManager.SwipeData swipe)
        {
            if (!dragging)
                return;
            // Cleared before the UI check, so a swipe that began on UI still resets the shared
            // static flag.
            dragging = false;
            if (swipe.begunOnUI)
                return;
            
            if (mode == Mode.TopView)
            {
                OnDragEnd();
                return;
            }
            
            if (rotateKeyPressed)
                OnRotationEnd();
            else if (dragKeyPressed)
                OnTranslateEnd();
            else if (zoomKeyPressed)
                OnZoomEnd();
        }
        
        //==========================================
        void OnDragBegin(Vector2 pos, bool begunOnUI)
        {
            if (begunOnUI)
                return;
            
            switch (doubleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationBegin();
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateBegin();
                    break;
            }
        }
        
        //==========================================
        void OnDragMove(InputManager.SwipeData drag)
        {
            if (drag.begunOnUI)
                return;
            
            switch (doubleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationMove(drag.deltaPos);
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateMove(drag.deltaPos);
                    break;
            }
        }
        
        //==========================================
        void OnDragEnd()
        {
            switch (doubleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationEnd();
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateEnd();
                    break;
            }
        }

        //==========================================
        void OnDrag3Begin(Vector2 pos, bool begunOnUI)
        {
            if (begunOnUI)
                return;
            
            switch (tripleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationBegin();
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateBegin();
                    break;
            }
        }
        
        //==========================================
        void OnDrag3Move(InputManager.SwipeData drag)
        {
            if (drag.begunOnUI)
                return;
            
            switch (tripleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationMove(drag.deltaPos);
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateMove(drag.deltaPos);
                    break;
            }
        }
        
        //==========================================
        void OnDrag3End()
        {
            switch (tripleFingerDrag)
            {
                case TouchCommands.ROTATE:
                    OnRotationEnd();
                    break;
                case TouchCommands.TRANSLATE:
                    OnTranslateEnd();
                    break;
            }
        }
        
        //==========================================
        void OnPinchBegin(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            
            OnZoomBegin();
        }

        //==========================================
        void OnPinchMove(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            
            OnZoomMove(pinch.scaleFactor);
        }
        
        //==========================================
        void OnPinchEnd(InputManager.PinchData pinch)
        {
            if (pinch.begunOnUI)
                return;
            
            OnZoomEnd();
        }
        
        //==========================================
        /// <summary>
        /// Sets the camera pivot.
        /// </summary>
        /// <param name="newPos">New camera pivot.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param>  
        public void SetPivot(Vector3 newPos, bool immediate = false)
        {
            // Every public setter follows the same steps: BeginInterpolation captures the current
            // pose, the fields are changed, then EndInterpolation records the target pose.
            // Changing fields before BeginInterpolation would make the tween start from the new
            // values.
            BeginInterpolation();
            targetPos = newPos;
            EndInterpolation(immediate);
        }

        //==========================================
        /// <summary>
        /// Change the current distance by a delta value.
        /// </summary>
        /// <param name="zoomDelta">Zoom delta.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param>  
        public void ChangeZoom(float zoomDelta, bool immediate = false)
        {
            BeginInterpolation();
            if (mode == Mode.Navigate)
                targetPos += GetProjectedForward() * zoomDelta * keyMoveSpeed;
            else
            {
                // zoomDelta is in the same units as the scroll wheel. Example: a delta of 1 with
                // zoomSpeed 30 moves the camera one unit closer.
                distance -= zoomDelta * zoomSpeed / 30;
                distance = Mathf.Clamp(distance, minDistance, maxDistance);
            }
            EndInterpolation(immediate);
        }

        //==========================================
        /// <summary>
        /// Sets the camera pivot, distance and angles using the values from another camera.
        /// </summary>
        /// <param name="otherCam">Template camera to copy the camera values.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param>        
        public void SetCameraPos(OrbitCamStatus otherCam = null, bool immediate = false)
        {
            if (otherCam == null)
                ResetPos(immediate);
            else
            {
                // The ranges are copied before the tween starts, so the copied pose is checked
                // against the other camera's limits.
                SetRangesFrom(otherCam);

                BeginInterpolation();
                mode = otherCam.mode;
                targetPos = otherCam.targetPos;
                distance = otherCam.distance;
                pitch = otherCam.pitch;
                yaw = otherCam.yaw;
                EndInterpolation(immediate);
            }
        }
        
        //==========================================
        /// <summary>
        /// Sets the camera pivot, distance and angles using the provided values.
        /// </summary>
        /// <param name="pivot">New camera target position.</param>
        /// <param name="rotation">New camera target rotation.</param>
        /// <param name="distance">New camera distance.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param>        
        public void SetCameraPos(Vector3 pivot, Vector3 rotation, float distance, bool immediate = false)
        {
            BeginInterpolation();
            targetPos = pivot;
            this.distance = distance;
            pitch = rotation.x;
            yaw = rotation.y;
            EndInterpolation(immediate);
            
        }

        //==========================================
        /// <summary>
        /// Sets the camera pitch and yaw angles.
        /// </summary>
        /// <param name="newPitch">New pitch angle.</param>
        /// <param name="newYaw">New yaw angle.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        public void SetAngles(float newPitch, float newYaw, bool immediate = false)
        {
            BeginInterpolation();
            pitch = newPitch;
            yaw = newYaw;
            EndInterpolation(immediate);
        }
        
        //==========================================
        /// <summary>
        /// Calculate the camera pivot and distance to fit all the objects included in the provided Box.<br/>
        /// The camera orientation is tweened during the calculation but the distance and pivot are applied immediately.
        /// </summary>
        /// <param name="bb">Box that include all objects to fit.</param>
        /// <param name="resetAngles">Whether to reset the camera orientation at the default distance while fitting objects.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        /// <param name="verticalCentering">If false, keeps the vertical pivot, otherwise sets the vertical pivot to the bounding box center.</param> 
        /// <param name="verticalFit">If true, fit the vertical box size, otherwise uses the horizontal box size.</param> 
        public void IncludeBB(Bounds bb, bool resetAngles = false, bool immediate = false, bool verticalCentering = true, bool verticalFit = false)
        {
            BeginInterpolation();
            if (resetAngles)
            {
                pitch = pitch0;
                yaw = yaw0;
            }

            if (verticalFit)
            {
                float screenRatio = (float)Screen.width / Screen.height;
                // The fit distance is half the box diagonal divided by tan(fov/2). The vertical
                // variant divides the tangent by the aspect ratio. Example: with fov 60 and a
                // diagonal of 10, distance = 5 / 0.577 ≈ 8.66.
                distance = bb.size.magnitude * 0.5f / (Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad ) / screenRatio);
            }
            else
                distance = bb.size.magnitude * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad );
            
            // The fit never goes closer than minResetDistance. A zero-size box would otherwise
            // give distance 0.
            if (distance < minResetDistance)
                distance = minResetDistance;

            if (verticalCentering)
                targetPos = bb.center;
            else
            {
                targetPos.x = bb.center.x;
                targetPos.z = bb.center.z;
            }

            EndInterpolation(immediate);
        }

        //==========================================
        /// <summary>
        /// Calculate the camera pivot and distance to fit all the objects included in the provided Box in screen space.<br/>
        /// The camera orientation is tweened during the calculation but the distance and pivot are applied immediately.
        /// </summary>
        /// <param name="bb">Box that include all objects to fit.</param>
        /// <param name="resetAngles">Whether to reset the camera orientation at the default distance while fitting objects.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        /// <param name="view">Rect of the view space.</param> 
        /// <param name="boxFit">If true the box must fit in the viewport, rather than just box diagonal.</param> 
        /// <param name="thicknessFactor">Thickness of the box, only if boxFit is true.</param> 
        public void IncludeBBInView(Bounds bb, Rect view, bool resetAngles = false, bool immediate = false, bool boxFit = false, float thicknessFactor = 0)
        {
            BeginInterpolation();
            if (resetAngles)
            {
                pitch = pitch0;
                yaw = yaw0;
            }

            float screenRatio = (float)Screen.width / Screen.height;
            float horizontalSize = 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad ) ;
            if (boxFit)
            {
                // view.width and view.height are fractions of the screen. A smaller view needs a
                // larger distance to fit the same box. A zero width or height divides by zero.
                float widthDist = bb.size.x * (horizontalSize / screenRatio) / view.width;
                float lengthDist = bb.size.z * (horizontalSize / screenRatio) / view.width;
                
                float heightDist = bb.size.y * horizontalSize / view.height;
                // With boxFit, the height term is increased by thicknessFactor times the larger
                // horizontal extent, which leaves room for depth seen at an angle.
                distance = Mathf.Max(widthDist, heightDist + Mathf.Max(bb.size.z, bb.size.x)*thicknessFactor, lengthDist) ;
            }
            else
            {
                float verticalSize = horizontalSize * screenRatio;
                horizontalSize /= view.width;
                verticalSize /= view.height;

                float whDist = bb.size.magnitude * horizontalSize;
                float heDist = bb.size.magnitude * verticalSize;
                distance = Mathf.Max(whDist, heDist);
            }
            
            if (distance < minResetDistance)
                distance = minResetDistance;

            targetPos = bb.center;

            EndInterpolation(immediate);
        }

        //==========================================
        /// <summary>
        /// Sets the new camera mode and a new target position.
        /// </summary>
        /// <param name="newMode">New camera mode.</param>
        /// <param name="newPivot">New camera target position.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        public void SetMode(Mode newMode, Vector3 newPivot, bool immediate = false)
        {
            // A mode change tweens from the old pivot to the new one.
            bool tween = newMode != mode && !immediate;
            Vector3 oldPivot = targetPos;
            targetPos = newPivot;
            SetMode(newMode, immediate);
            if (tween)
                startPos = oldPivot;
        }

        //==========================================
        /// <summary>
        /// Sets the new camera mode.
        /// </summary>
        /// <param name="newMode">New camera mode.</param>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        public void SetMode(Mode newMode, bool immediate = false)
        {
            if (newMode != mode)
            {
                Mode oldMode = mode;

                BeginInterpolation();
                mode = newMode;
                // Entering a zero-distance mode puts the camera on the pivot. Leaving one restores
                // the saved distance, because the distance in that mode was 0.
                if (isZeroDistMode(mode))
                    distance = 0;
                else if (isZeroDistMode(oldMode))
                    distance = distance0;
                EndInterpolation(immediate);
            }
        }
        
        //==========================================
        void BeginInterpolation()
        {
            // The start rotation is read from the transform, not from pitch and yaw, so a tween
            // that starts in the middle of another one continues from the pose that is on screen.
            startRot = transform.localRotation;

            startPos = targetPos;
            startDist = distance;
            switching = true;
            time = 0;
            halfReached = false;
        }

        //==========================================
        void EndInterpolation(bool immediate = false)
        {
            // The end rotation is derived from the mode and the angles as they are after the
            // caller's changes.
            endRot = CalcRotation(mode);
            endPos = targetPos;
            endDist = distance;

            if (immediate)
            {
                switching = false;

                transform.localRotation = endRot;
            
                Vector3 distanceVector = new Vector3(0.0f, 0.0f, endDist);
                Vector3 pos = CalcPosition(endPos, endRot, distanceVector);
                transform.localPosition = pos;
                
                // Both events fire together on an immediate switch, so listeners always see the
                // half and end callbacks in that order.
                if (halfAnimation != null)
                    halfAnimation();
                if (endAnimation != null)
                    endAnimation();
            }
        }

        //==========================================
        Vector3 GlobalDirectionRelativeToParent(Vector3 dir)
        {
            if (transform.parent != null)
                return transform.parent.InverseTransformDirection(dir);
            else
                return dir;
        }

        //==========================================
        Vector3 GetProjectedForward()
        {
            Vector3 forward = GlobalDirectionRelativeToParent(transform.forward);
            // When the camera looks almost straight up or down (|y| > 0.7), forward flattens to
            // nearly zero. In that case the camera's up vector is used as the horizontal heading.
            if (Mathf.Abs(forward.y) > 0.7f)
                forward = GlobalDirectionRelativeToParent(transform.up);
            // The heading is flattened onto the XZ plane, so keyboard and Navigate movement never
            // changes the height.
            forward.y = 0;
            forward.Normalize();

            return forward;
        }

        //==========================================
        /// <summary>
        /// Saves the current camera position that will be applied with a call to ResetPos.
        /// </summary>
        public void SaveResetPos()
        {
            // During a tween, the saved pose is the destination of the tween, so saving
            // mid-animation does not store a pose in between. pitch and yaw are already at their
            // end values.
            if (switching)
            {
                distance0 = endDist;
                pitch0 = pitch;
                yaw0 = yaw;
                targetPos0 = endPos;
                mode0 = mode;
            }
            else
            {
                distance0 = distance;
                pitch0 = pitch;
                yaw0 = yaw;
                targetPos0 = targetPos;
                mode0 = mode;
            }
        }

        //==========================================
        /// <summary>
        /// Resets the camera position to the one previously saved from a call to SaveResetPos.
        /// </summary>
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        /// <param name="changeMode">If true the camera mode is also changed back to the one saved during the last call to SaveResetPos.</param> 
        public void ResetPos(bool immediate = false, bool changeMode = false)
        {
            BeginInterpolation();
            if (changeMode)
                mode = mode0;
            
            // A zero-distance mode always resets to distance 0 instead of the saved distance.
            if ( isZeroDistMode(mode))
                distance = 0;
            else
                distance = distance0;

            pitch = pitch0;
            yaw = yaw0;
            
            targetPos = targetPos0;
            
            EndInterpolation(immediate);
        }

        //==========================================
        /// <summary>
        /// Resets the camera position to the one previously saved from a call to SaveResetPos, but using a custom
        /// bounding box size in conjunction with the saved pitch and yaw angles.
        /// </summary>
        /// <param name="bbSize">Size of the bounding box to estimate the camera distance with the saved pitch and yaw angles.</param> 
        /// <param name="immediate">If true sets the new camera directly without tweening animation.</param> 
        /// <param name="changeMode">If true the camera mode is also changedback to the one saved during the last call to SaveResetPos.</param> 
        public void ResetBBPos(float bbSize, bool immediate = false, bool changeMode = false)
        {
            BeginInterpolation();
            if (changeMode)
                mode = mode0;
            
            distance = bbSize * 0.5f / Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad );
            // The result is never closer than the saved distance, so a small box does not zoom in
            // past the saved view.
            if (distance < distance0)
                distance = distance0;
            pitch = pitch0;
            yaw = yaw0;
            
            targetPos = targetPos0;
            
            EndInterpolation(immediate);
        }
        
        //==========================================
        /// <summary>
        /// Sets a box that cannot be crossed by the camera.<br/>
        /// Removes all previous no fly zones.
        /// </summary>
        /// <param name="b">Box no cross zone.</param>
        public void SetNoFlyZone(Bounds b)
        {
            enableNoFlyZone = true;
            // Only a box that contains the new position causes a rejection. A fast move can still
            // cross a thin box in one frame.
            noFlyZone.Clear();
            noFlyZone.Add(b);
        }
        
        //==========================================
        /// <summary>
        /// Adds a box that cannot be crossed by the camera.<br/>
        /// See also SetNoFlyZone and ResetNoFlyZone.
        /// </summary>
        /// <param name="b">Box no cross zone.</param>
        public void AddNoFlyZone(Bounds b)
        {
            enableNoFlyZone = true;
            noFlyZone.Add(b);
        }

        //==========================================
        /// <summary>
        /// Remove all no fly zones and allows the camera to cross them.
        /// </summary>
        public void ResetNoFlyZone()
        {
            enableNoFlyZone = false;
            noFlyZone.Clear();
        }

        //==========================================
        /// <summary>
        /// Updates the camera transforms.
        /// </summary>
        /// Apply mouse and keyboard commands, smooth camera rotation, and
        /// ensure the camera does not cross no fly zones.
        public override void LateUpdate()
        {
            Vector3 distanceVector = new Vector3(0.0f, 0.0f, distance);
            if (switching)
            {
                // switchDuration must be greater than zero. With zero, the division makes time
                // infinite and the tween ends on the first frame.
                time += Time.deltaTime / switchDuration;
                float t = Mathf.SmoothStep(0.0f, 1.0f, time);

                // With SmoothStep, t reaches 0.5 exactly when time reaches 0.5, so the half event
                // fires at mid-duration and only once per tween.
                if (!halfReached && t >= 0.5f)
                {
                    halfReached = true;
                    if (halfAnimation != null)
                        halfAnimation();
                }

                if (time >= 1f)
                {
                    switching = false;
                    transform.localRotation = endRot;
                    // The final frame places the camera from targetPos and the current distance,
                    // which EndInterpolation set to endPos and endDist, unless a setter changed
                    // them during the tween.
                    transform.localPosition = CalcPosition(targetPos, endRot, distanceVector);
                    
                    if (endAnimation != null)
                        endAnimation();
                }
                else
                {
                    transform.localRotation = Quaternion.Lerp(startRot, endRot, t);
                    curPos = Vector3.Lerp(startPos, endPos, t);
                    curDist = Mathf.Lerp(startDist, endDist, t);
                    distanceVector = new Vector3(0.0f, 0.0f, curDist);
                    transform.localPosition = CalcPosition(curPos, transform.localRotation, distanceVector);
                }
            }
            else
            {
                // These locals hide the tween fields of the same names and store this frame's pose
                // for the no-fly rollback.
                Quaternion startRot = transform.localRotation;

                Vector3 startPos = targetPos;
                float startYaw = yaw;
                float startPitch = pitch;
                float startDistance = distance;
                bool zoomEnabled = true;

                if (mode == Mode.Orbit || mode == Mode.Navigate || mode == Mode.Fixed)
                {
                    if (movingXY && !lockCameraDrag)
                    {
                        // Rotation applies only in Orbit, Navigate and Fixed modes. In TopView,
                        // rotation gestures have no effect here.
                        yaw -= moveXY.x * rotateSpeed * invertFactor;
                        yaw = MathUtility.ClampAngle(yaw, minYaw, maxYaw);

                        pitch += moveXY.y * rotateSpeed * invertFactor;
                        pitch = MathUtility.ClampAngle(pitch, minPitch, maxPitch);
                        
                        // Marks that this frame changed the angles, so a no-fly rejection backs
                        // the camera off instead of restoring its distance.
                        zoomEnabled = false;
                    }
                }
                
                // Computed after the rotation input but before the no-fly check, so a rejected
                // frame can swap it back to the rotation held at the start of the frame.
                Quaternion targetRot = CalcRotation(mode); //can be modified by lock drag
                
                // Pinch (slide back and forth) to dolly in and out
                if (movingZ && !lockCameraZoom)
                {  
                    // This early return ends LateUpdate for the whole frame, so in a locked top
                    // view no keyboard, wheel, drag or transform update runs while a zoom gesture
                    // is active. The same holds for the returns at the key, wheel and drag checks
                    // further down.
                    if (lockDragInTopView && mode == Mode.TopView)
                        return;
                    
                    if (mode == Mode.Navigate)
                    {
                        // In Navigate mode a pinch moves the pivot along the flat forward
                        // direction instead of changing the distance. Spreading the fingers (moveZ
                        // < 1) moves it forward.
                        float moveZamount = (1 - moveZ);
                        targetPos += GetProjectedForward() * moveZamount * keyMoveSpeed;
                    }
                    else if (mode != Mode.Fixed)
                    {
                        // The pinch ratio moveZ is applied to the distance saved when the gesture
                        // began, not to the current distance, so it does not compound from frame
                        // to frame. Example: with moveZ = 1.2, zoomSpeed = 30 and origDist = 10,
                        // clampZoomSpeed = 0.2 * 0.3 + 1 = 1.06 and distance = 1.2 * 1.06 * 10 =
                        // 12.72.
                        float clampZoomSpeed = (moveZ - 1) * (zoomSpeed / 100) + 1;
                        distance = moveZ * clampZoomSpeed * origDist;
                        distance = Mathf.Clamp(distance, minDistance, maxDistance);
                    }
                }
                
                //commands from keyboard
                if (Input.anyKey && !UI_Utils.IsAnyInputFieldFocused())
                {
                    //move forward backward
                    if (enableMoveWithKeys && !lockCameraZoom && mode != Mode.Fixed)
                    {
                        if (zoomInKeys.Any(x => Input.GetKey(x)))
                        {
                            if (lockDragInTopView && mode == Mode.TopView)
                                return;
                            
                            if (mode != Mode.Navigate)
                            {
                                // The rate is 5 * zoomSpeed / 30 units per second: 5 with the
                                // default zoomSpeed of 30.
                                distance -= Time.deltaTime * 5 * zoomSpeed / 30;
                                distance = Mathf.Clamp(distance, minDistance, maxDistance);
                            }
                        }
                        else if (zoomOutKeys.Any(x => Input.GetKey(x)))
                        {
                            if (lockDragInTopView && mode == Mode.TopView)
                                return;
                            
                            if (mode != Mode.Navigate)
                            {
                                distance += Time.deltaTime * 5 * zoomSpeed / 30;
                                distance = Mathf.Clamp(distance, minDistance, maxDistance);
                            }
                        }
                    }

                    //move sideways
                    if (enableMoveWithKeys && !lockCameraDrag && !translate)
                    {
                        if (mode != Mode.Fixed)
                        {
                            float deltaDist = Time.deltaTime * keyMoveSpeed;
                            if (fastKeys.Any(x => Input.GetKey(x)))
                                deltaDist *= fastMoveMultiplier;
                            // When both the fast and slow keys are held, both multipliers apply.
                            // With the defaults, 5 * 0.2 = 1, which is normal speed. Control is
                            // also in dragKeys by default.
                            if (slowKeys.Any(x => Input.GetKey(x)))
                                deltaDist *= slowMoveMultiplier;
                            
                            if (moveForwardKeys.Any(x => Input.GetKey(x)))
                                targetPos += GetProjectedForward() * deltaDist;
                            else if (moveBackwardKeys.Any(x => Input.GetKey(x)))
                                targetPos -= GetProjectedForward() * deltaDist;
                    
                            if (moveRightKeys.Any(x => Input.GetKey(x)))
                                targetPos += GlobalDirectionRelativeToParent(transform.right) * deltaDist;
                            else if (moveLeftKeys.Any(x => Input.GetKey(x)))
                                targetPos -= GlobalDirectionRelativeToParent(transform.right) * deltaDist;
                
                            // Up and down move along the parent's Y axis, not the camera's own up
                            // direction.
                            if (moveUpKeys.Any(x => Input.GetKey(x)))
                                targetPos.y += deltaDist;
                            else if (moveDownKeys.Any(x => Input.GetKey(x)))
                                targetPos.y -= deltaDist;
                        }

                        if (mode != Mode.TopView)
                        {
                            float deltaAngle = Time.deltaTime * keyRotateSpeed;
                            if (fastKeys.Any(x => Input.GetKey(x)))
                                deltaAngle *= fastMoveMultiplier;
                            if (slowKeys.Any(x => Input.GetKey(x)))
                                deltaAngle *= slowMoveMultiplier;
                
                            if (rotateUpKeys.Any(x => Input.GetKey(x)))
                            {
                                pitch -= deltaAngle;
                                pitch = MathUtility.ClampAngle(pitch, minPitch, maxPitch);
                            }
                            else if (rotateDownKeys.Any(x => Input.GetKey(x)))
                            {
                                pitch += deltaAngle;
                                pitch = MathUtility.ClampAngle(pitch, minPitch, maxPitch);
                            }
                            if (rotateRightKeys.Any(x => Input.GetKey(x)))
                            {
                                yaw += deltaAngle;
                                yaw = MathUtility.ClampAngle(yaw, minYaw, maxYaw);
                            }
                            else if (rotateLeftKeys.Any(x => Input.GetKey(x)))
                            {
                                yaw -= deltaAngle;
                                yaw = MathUtility.ClampAngle(yaw, minYaw, maxYaw);
                            }
                        }
                    }
                }
                
                //wheel zoom
                if (Input.mousePosition.x >= 0
                    && Input.mousePosition.y >= 0
                    && Input.mousePosition.x <= Screen.width
                    && Input.mousePosition.y <= Screen.height)
                {
                    if (lockDragInTopView && mode == Mode.TopView)
                        return;
                    
                    float scrollWheelAmount = Input.GetAxis("Mouse ScrollWheel");
                    if (!lockCameraZoom && scrollWheelAmount != 0)
                    {
                        // Returning here skips the drag step and the transform write for this
                        // frame, so scrolling over UI freezes the camera for that frame.
                        if (SingleAccessPoint<InputManager>.instance.IsPointerOverUI())
                            return;
                        
                        if (mode == Mode.Navigate)
                            targetPos += GetProjectedForward() * scrollWheelAmount * keyMoveSpeed;
                        else
                        {
                            distance -= scrollWheelAmount * zoomSpeed / 30f;
                            distance = Mathf.Clamp(distance, minDistance, maxDistance);
                        }
                    }
                }

                //drag
                if (translate && !lockCameraDrag)
                {
                    // In a zero-distance mode the camera sits on the pivot, so a pan is refused.
                    // Like the other returns, this one also skips the transform write for the
                    // frame.
                    if (isZeroDistMode(mode))
                        return;
                    if (lockDragInTopView && mode == Mode.TopView)
                        return;

                    var dSpeed = dragSpeed;
                    // With proportional drag, the pan speed scales with the distance, so content
                    // under the finger moves at a similar screen rate at any zoom.
                    if (proportionalDrag)
                        dSpeed *= distance;
                    // Pan directions are converted into the parent's space because targetPos is a
                    // local position.
                    targetPos -= translateAmount.x * GlobalDirectionRelativeToParent(transform.right) * dSpeed;
                    targetPos -= translateAmount.y * GlobalDirectionRelativeToParent(transform.up) * dSpeed;
                    
                    zoomEnabled = false;
                }
                
                distanceVector.z = distance;

                Vector3 newPos = CalcPosition(targetPos, targetRot, distanceVector);
                
                //reject camera going in no cross zone
                if (enableNoFlyZone)
                {
                    bool inside = false;
                    foreach (var b in noFlyZone)
                    {
                        if (b.Contains(newPos))
                        {
                            inside = true;
                            break;
                        }
                    }
                    
                    // A frame that would put the camera inside any no-fly box is rolled back:
                    // angles, pivot and rotation return to their values at the start of the frame.
                    if (inside)
                    {
                        targetRot = startRot;
                        yaw = startYaw;
                        pitch = startPitch;
                        targetPos = startPos;
                        
                        // When no rotation or drag ran this frame, the rejected move can only have
                        // come from zoom or keys, so the distance is restored. After a rotation or
                        // drag, the distance grows a little instead, so the camera is pushed back
                        // out of the box over the next frames rather than staying stuck at the
                        // same point.
                        if (zoomEnabled)
                            distance = startDistance;
                        else
                        {
                            distance += Time.deltaTime * 5 * zoomSpeed / 30;
                            distance = Mathf.Clamp(distance, minDistance, maxDistance);
                        }
                        
                        distanceVector.z = distance;
                        newPos = CalcPosition(targetPos, targetRot, distanceVector);
                    }
                }
                
                transform.localRotation = targetRot;
                transform.localPosition = newPos;
            }
        }
    }
}
