/*
 * Turns Unity touch input, or the mouse plus modifier keys when no touch is present, into gesture
 * events: taps, single-finger swipes, two-finger drags, pinches and three-finger drags. Each frame
 * Update passes every touch, by phase, to onTouchBegin, onTouchMove or onTouchEnd. These keep one
 * TouchData per finger in the data list, raycast into the scene and raise tap and swipe events.
 * PinchDetector then reads the same list to start, switch or end the multi-finger gestures.
 * Positions are viewport coordinates from 0 to 1, and one SwipeData and one PinchData instance are
 * reused and handed to every listener, so handlers see the same object change between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorlenia.Lib3D
{
    public class InputManager : SingleAccessPoint<InputManager>
    {
        /// <summary>
        /// Set in Awake from the DragPlane layer; onTouchBegin and onTouchMove remove these layers
        /// from raycasLayerMask, so a hit on that plane is never reported.
        /// </summary>
        [HideInInspector]
        public int FloorLayerMask;

        public bool oldInputSystem = true;
        /// <summary>
        /// -1 sets every bit, so by default raycasts consider all layers except those in
        /// FloorLayerMask.
        /// </summary>
        public LayerMask raycasLayerMask = -1;
        /// <summary>
        /// Replaced in Awake by the index of the layer named UI; only the custom UI check on the
        /// new input path compares against it.
        /// </summary>
        int uiLayerId = 5;
        /// <summary>
        /// swipeId holds this whenever no swipe runs; pinchIdA and pinchIdB start with it.
        /// </summary>
        const int FREE_ID = -99;
        /// <summary>
        /// Negative ids mark the mouse pointer and the two extra fingers Update adds for pinch and
        /// drag emulation; IsPointerOverUI treats any negative id as the mouse.
        /// </summary>
        const int MOUSE_ID = -1;
        const int MOUSE_2_ID = -2;
        const int MOUSE_3_ID = -3;
        /// <summary>
        /// Viewport offset of the fixed second finger in pinch emulation: 0.2 of the screen width
        /// to the right of where the button went down.
        /// </summary>
        readonly Vector2 START_PINCH_OFFSET = new Vector2(0.2f, 0);
        /// <summary>
        /// Viewport offset of the second finger in drag emulation; it follows the mouse about 0.07
        /// away, so both fingers move together and read as a drag.
        /// </summary>
        readonly Vector2 DRAG_OFFSET = new Vector2(0.05f, 0.05f);


        [Header("SENSITIVITY CALIBRATION")]
        [Tooltip("Max distance (% of screen size) between fingers to recognize the gesture as a drag\nIf fingers distance is bigger than this it is recognized as a pinch")]
        public float DragMaxDistance = 0.3f;

        [Tooltip("% of distance change between fingers to switch the drag to a pinch")]
        public float ScaleChangeTolerance = 0.25f;

        /// <summary>
        /// Seconds a steady press must last before onTouchMove raises the tap while the finger is
        /// still down; a release before that raises it in onTouchEnd.
        /// </summary>
        const float TAP_DELAY = 0.2f;
        /// <summary>
        /// Viewport distance a finger may drift from its start and still count as unmoved; compared
        /// squared, so 0.005 becomes 0.000025.
        /// </summary>
        const float STEADY_MAX_MOVE = 0.005f;

        /// <summary>
        /// State of one real or virtual finger from press to release, kept in data and looked up by
        /// fingerId.
        /// </summary>
        class TouchData
        {
            public int fingerId;
            /// <summary>
            /// Time.time at the press; clickDuration is recomputed from it on each move.
            /// </summary>
            public float clickTime;
            public float clickDuration;
            /// <summary>
            /// Set once a tap has been raised, so onTouchMove and onTouchEnd never raise a second
            /// tap for the same press.
            /// </summary>
            public bool tapFired;
            /// <summary>
            /// Becomes true the first time the finger leaves the steady radius and stays true until
            /// the next press resets it.
            /// </summary>
            public bool moved;
            public Vector2 startPos;
            public Vector2 curPos;
            /// <summary>
            /// Transform from the latest raycast, or null on a miss; WantHit uses it to decide
            /// whether hit events fire.
            /// </summary>
            public Transform hit;
            public RaycastHit hitInfo;
            public bool begunOnUI = true;

            public TouchData(int id = FREE_ID)
            {
                fingerId = id;
            }
        }
        /// <summary>
        /// One entry per finger currently down, in the order the presses began; PinchDetector takes
        /// the first two entries as the gesture fingers.
        /// </summary>
        List<TouchData> data = new List<TouchData>();
        /// <summary>
        /// Whether any mouse button was down on the previous frame; Update compares it with the
        /// current state to find press and release edges.
        /// </summary>
        bool pressed = false;
        bool pinch = false;
        /// <summary>
        /// Fingers that own the current pinch, drag or three-finger drag; PinchDetector ends that
        /// gesture when either of them is no longer in data.
        /// </summary>
        int pinchIdA = FREE_ID, pinchIdB = FREE_ID;
        /// <summary>
        /// fingerId of the finger driving the single-finger swipe, or FREE_ID.
        /// </summary>
        int swipeId = FREE_ID;
        /// <summary>
        /// Common payload: whether the press started over UI, the raycast result, and the mouse
        /// button, which stays Left for real touches.
        /// </summary>
        public class BaseEventData
        {
            public bool begunOnUI;
            public RaycastHit hitData;
            public PointerEventData.InputButton mouseId;

            public BaseEventData(PointerEventData.InputButton mouse = 0)
            {
                mouseId = mouse;
            }
            public BaseEventData(bool onUI, RaycastHit hit, PointerEventData.InputButton mouse = 0)
            {
                begunOnUI = onUI;
                hitData = hit;
                mouseId = mouse;
            }
        }
        public class PosHitData : BaseEventData
        {
            public Vector2 pos;

            public PosHitData(Vector2 position, bool onUI, RaycastHit hit, PointerEventData.InputButton mouse = 0) : base(onUI, hit, mouse)
            {
                pos = position;
            }
        }
        /// <summary>
        /// Positions of the two gesture fingers in viewport units; one instance serves pinch, drag
        /// and three-finger drag, with start positions set when a gesture begins and current
        /// positions refreshed each frame by PinchDetector.
        /// </summary>
        public class PinchData
        {
            public bool begunOnUI;
            public Vector2 startPosA, startPosB;
            public Vector2 posA, posB;
            public float curLen
            {
                get { return (posA - posB).magnitude; }
            }
            /// <summary>
            /// Current distance divided by start distance, e.g. start 0.2 and current 0.3 give 1.5;
            /// a start distance of about zero yields 1 so nothing is divided by zero.
            /// </summary>
            public float scaleFactor
            {
                get
                {
                    float startLen = (startPosA - startPosB).magnitude;
                    if (Mathf.Approximately(startLen, 0f))
                        return 1f;
                    return curLen / startLen;
                }
            }
            public Vector2 center
            {
                get { return (posA + posB) * 0.5f; }
            }

        }
        PinchData sharedPinchData;

        /// <summary>
        /// True while any multi-finger gesture runs; taps and swipe starts and updates are held
        /// back then.
        /// </summary>
        bool anyDrag
        {
            get
            {
                return pinch || drag || drag3;
            }
        }
        bool drag, drag3;

        /// <summary>
        /// Single-finger swipes fill it in onTouchMove; drags and three-finger drags reuse it with
        /// positions set to the midpoint of the first two fingers.
        /// </summary>
        public class SwipeData : BaseEventData
        {
            public bool curOnUI;
            public Vector2 startPos, curPos, prevPos;
            public float startTime, curTime;
            public RaycastHit startHitData;
            public Vector2 totalDeltaPos
            {
                get { return curPos - startPos; }
            }
            public Vector2 deltaPos
            {
                get { return curPos - prevPos; }
            }
            /// <summary>
            /// Time elapsed since the swipe or drag began, not since the previous update.
            /// </summary>
            public float deltaTime
            {
                get { return curTime - startTime; }
            }
            public SwipeData() : base() { }
        }
        SwipeData sharedSwipeData;
        bool isSwipeActive
        {
            get
            {
                return swipeId != FREE_ID;
            }
        }
        //=============== EVENTS

        public delegate void PosEvent(Vector2 pos, bool begunOnUI);
        public event PosEvent beginClick;
        public delegate void PosHitEvent(PosHitData data);
        /// <summary>
        /// Raised on every press that gets past the UI filter, whether or not the raycast hit
        /// something; on a miss hitData is a default RaycastHit.
        /// </summary>
        public event PosHitEvent beginClickHit;

        /// <summary>
        /// Raised on every release of a tracked finger, after any tap and swipe end.
        /// </summary>
        public event PosEvent endClick;
        public event PosEvent shortClick; // click with no hit
        public event PosHitEvent shortClickHit; // click with hit

        public delegate void SwipeEvent(SwipeData s);
        public event SwipeEvent swipeBegin, swipeHitBegin, swipeMove, swipeEnd;

        /// <summary>
        /// Receives the midpoint of the two fingers and whether either began over UI.
        /// </summary>
        public event PosEvent dragBegin;
        public event SwipeEvent dragMove;
        public delegate void VoidEvent();
        public event VoidEvent dragEnd;

        public delegate void PinchEvent(PinchData p);
        public event PinchEvent pinchBegin, pinchMove, pinchEnd;

        public event PosEvent drag3Begin;
        public event SwipeEvent drag3Move;
        public event VoidEvent drag3End;

        //====================

        /// helper to convert pos (which is in viewport % 0..1 units) in pixels
        public static Vector2 PosToScreen(Vector2 pos)
        {
            return Camera.main.ViewportToScreenPoint(pos); // convert from 0-1 range to screen pixels, for GUI
        }

        public override void Awake()
        {
            base.Awake();
            // Raycasts in onTouchBegin and onTouchMove exclude this mask.
            FloorLayerMask = LayerMask.GetMask("DragPlane");
            uiLayerId = LayerMask.NameToLayer("UI");
        }
        
        void Start()
        {
            // With this on, touches also drive the mouse API; Update reads the mouse only when
            // touchCount is zero, so one finger is not handled twice.
            Input.simulateMouseWithTouches = true;

            sharedPinchData = new PinchData();
            sharedSwipeData = new SwipeData();

            MyReset();
        }

        /// <summary>
        /// Drops all finger state and gesture flags without raising any end events.
        /// </summary>
        void MyReset()
        {
            data.Clear();
            pinch = false;
            drag = false;
            drag3 = false;
            swipeId = FREE_ID;
            pressed = false;
        }

        /// <summary>
        /// Maps the virtual ids -1, -2 and -3 to 0, 1 and 2 and leaves touch ids unchanged, giving
        /// OnGUI a non-negative colour index.
        /// </summary>
        int GetCleanId(int id)
        {
            if (id < 0) // if id<0 convert negative id's to 0,1,2..
                return (-id) - 1;
            return id;
        }
        bool WantHit(TouchData d)
        {
            return (d.hit != null || enableNullHit);
        }
        /// if create false return corresponds to fingerId
        /// if create true and id not present, we create new TouchData and return it
        TouchData GetTouchData(int id, bool create = false)
        {
            // Linear search by fingerId; with create, a new TouchData is appended at the end,
            // which keeps data in press order.
            TouchData td = data.Find(x => x.fingerId == id);
            if (td == null || td.fingerId != id)
            {
                if (create)
                {
                    td = new TouchData(id);
                    data.Add(td);
                }
                else
                    return null;
            }
            return td;
        }
        // This is used instead of UI/EventSystems/EventSytem.cs IsPointerOverGameObject 
        // because EventSystem only looks at control nodes on the sceneview and
        // there's only one sceneview. So scaling to windows with various sizes
        // wouldn't work.

        bool CustomIsPointerOverUIObject(int touchId = MOUSE_ID)
        {
            // Builds a pointer event at the mouse or touch position and raycasts through every
            // raycaster of the current EventSystem; the pointer counts as over UI only if a hit
            // object is on the UI layer.
            PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
            if (touchId < 0) // mouse
            {
                eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }
            else // touch
            {
                // An index at or past touchCount, which TouchIndexOf returns for an unknown
                // fingerId, answers false.
                if (Input.touchCount > touchId)
                    eventDataCurrentPosition.position = Input.GetTouch(touchId).position;
                else // invalid touchId, maybe call were from simulation...
                    return false;
            }
            // The result list is a reused field, so it is cleared before each query.
            uiRaycastResults.Clear();
            EventSystem.current.RaycastAll(eventDataCurrentPosition, uiRaycastResults);
            for (int i = 0; i < uiRaycastResults.Count; i++)
            {
                if (uiRaycastResults[i].gameObject.layer == uiLayerId)
                {
                    return true;
                }
            }
            return false;
        }
        /// touchId here is the (0-based) index of touch. So it is NOT the same as fingerId...
        /// touchId<0 is assumed to be mouse
        public bool IsPointerOverUI(int touchId = MOUSE_ID)
        {
            // The old input path uses Unity's own check with the id as given, and the new path
            // uses the custom raycast; both answer false when there is no current EventSystem.
            if (oldInputSystem)
            {
                return EventSystem.current && EventSystem.current.IsPointerOverGameObject(touchId);
            }
            else
            {
                return EventSystem.current && CustomIsPointerOverUIObject(touchId);
            }
        }
        /// <summary>
        /// On the old input path, and for negative mouse ids, the id passes through unchanged;
        /// otherwise the fingerId is looked up among the current touches, and touchCount is
        /// returned when none matches.
        /// </summary>
        int TouchIndexOf(int id)
        {
            if (oldInputSystem || id < 0)
                return id;
            for (int i = 0; i < Input.touchCount; i++)
                if (Input.GetTouch(i).fingerId == id)
                    return i;
            return Input.touchCount;
        }
        /// <summary>
        /// Starts tracking a finger: it resets its TouchData, raises beginClick, raycasts from the
        /// main camera through the viewport position, then raises beginClickHit. With
        /// ignoreTouchOnUI set and the press over UI, no TouchData is created, so later moves and
        /// the release of that finger find nothing.
        /// </summary>
        void onTouchBegin(int id, Vector2 pos, PointerEventData.InputButton mouseId = PointerEventData.InputButton.Left)
        {
            bool overUI = false;
            // Update passes fingerIds here; on the new input path they are mapped to the touch
            // index that IsPointerOverUI expects.
            overUI = IsPointerOverUI(TouchIndexOf(id));

            // if user configured so, skip touch events events that starts over an interactive UI object
            if (ignoreTouchOnUI && overUI)
                return;
            // create is true, so a press on an id that is still tracked resets its existing entry
            // instead of adding a second one.
            TouchData d = GetTouchData(id, true);
            d.startPos = pos;
            d.curPos = pos;
            d.clickDuration = 0;
            d.clickTime = Time.time;
            d.tapFired = false;
            d.moved = false;
            d.begunOnUI = overUI;

            if (beginClick != null)
                beginClick(pos, overUI);

            // Cleared first so a miss leaves null rather than the transform from the previous
            // raycast.
            d.hit = null;
            if (Physics.Raycast(Camera.main.ViewportPointToRay(pos), out d.hitInfo, float.PositiveInfinity, raycasLayerMask & ~FloorLayerMask))
                d.hit = d.hitInfo.transform;

            if (beginClickHit != null)
                beginClickHit(new PosHitData(pos, overUI, d.hitInfo, mouseId));
        }

        /// <summary>
        /// Updates a tracked finger on every frame that is neither its begin nor its end,
        /// stationary frames included, which lets the tap timer fire while the finger rests. It
        /// refreshes the raycast and position, may raise a delayed tap, and starts or advances the
        /// single-finger swipe.
        /// </summary>
        void onTouchMove(int id, Vector2 pos, PointerEventData.InputButton mouseId = PointerEventData.InputButton.Left)
        {

            bool overUI = IsPointerOverUI(TouchIndexOf(id));
            if (ignoreTouchOnUI && overUI)
                return;

            TouchData d = GetTouchData(id);
            if (d == null)
            {
                Debug.LogWarning("fingerId " + id + " not found on TouchMove");
                return;
            }

            d.hit = null;
            if (Physics.Raycast(Camera.main.ViewportPointToRay(pos), out d.hitInfo, float.PositiveInfinity, raycasLayerMask & ~FloorLayerMask))
                d.hit = d.hitInfo.transform;

            d.curPos = pos;
            d.clickDuration = Time.time - d.clickTime;
            // moved only goes from false to true, so returning to the start point does not make
            // the finger steady again.
            if (!d.moved)
                d.moved = (d.curPos - d.startPos).sqrMagnitude > STEADY_MAX_MOVE * STEADY_MAX_MOVE;

            // A finger that stays inside the steady radius for more than 0.2 seconds with no
            // multi-finger gesture raises its tap here while still held; tapFired then keeps the
            // release from raising another.
            if (!d.tapFired && d.clickDuration > TAP_DELAY)
            {
                if (!d.moved && !anyDrag)
                {   // fire tap event
                    d.tapFired = true;
                    if (shortClick != null)
                        shortClick(d.curPos, d.begunOnUI);
                    if (WantHit(d) && shortClickHit != null)
                        shortClickHit(new PosHitData(d.curPos, d.begunOnUI, d.hitInfo, mouseId));
                }
            }
            // A swipe needs a finger that has moved and no multi-finger gesture, and it starts
            // only when this is the only tracked finger.
            if (d.moved && !anyDrag)
            {
                if (swipeId == FREE_ID && data.Count == 1) // swipe start
                {
                    swipeId = d.fingerId;
                    sharedSwipeData.mouseId = mouseId;
                    sharedSwipeData.begunOnUI = sharedSwipeData.curOnUI = d.begunOnUI;
                    sharedSwipeData.startTime = sharedSwipeData.curTime = Time.time;
                    // Start, previous and current positions all take the press position, so the
                    // first swipeMove measures from where the finger went down.
                    sharedSwipeData.startPos = sharedSwipeData.prevPos = sharedSwipeData.curPos = d.startPos;
                    sharedSwipeData.startHitData = sharedSwipeData.hitData = d.hitInfo;
                    if (swipeBegin != null)
                        swipeBegin(sharedSwipeData);
                    if (WantHit(d) && swipeHitBegin != null)
                        swipeHitBegin(sharedSwipeData);
                }
                else if (d.fingerId == swipeId) // swipe update
                {
                    // Only the owning finger advances the swipe; prevPos keeps the last position
                    // so deltaPos is the step since the previous update.
                    sharedSwipeData.prevPos = sharedSwipeData.curPos;
                    sharedSwipeData.curTime = Time.time;
                    sharedSwipeData.curPos = pos;
                    // curOnUI follows the pointer as it is now, while begunOnUI keeps the state at
                    // the press.
                    sharedSwipeData.curOnUI = overUI;
                    sharedSwipeData.hitData = d.hitInfo;
                    if (swipeMove != null)
                        swipeMove(sharedSwipeData);
                }
            }

        }

        /// <summary>
        /// Removes the finger before any event fires, so listeners and the next PinchDetector
        /// already see it gone. It raises a tap if none fired yet and the finger stayed steady
        /// outside multi-finger gestures, ends the swipe this finger owned, and raises endClick
        /// last.
        /// </summary>
        void onTouchEnd(int id, Vector2 pos, PointerEventData.InputButton mouseId = PointerEventData.InputButton.Left)
        {
            TouchData d = GetTouchData(id);
            if (d == null)
            {
                Debug.LogWarning("fingerId " + id + " not found on TouchEnd");
                return;
            }
            data.Remove(d);
            if (!d.tapFired)
            {
                if (!d.moved && !anyDrag)
                {
                    d.tapFired = true;
                    if (shortClick != null) shortClick(d.curPos, d.begunOnUI);
                    if (WantHit(d) && shortClickHit != null) shortClickHit(new PosHitData(d.curPos, d.begunOnUI, d.hitInfo, mouseId));
                }
            }

            if (swipeId == d.fingerId) // swipe ended
            {
                swipeId = FREE_ID;
                if (swipeEnd != null)
                    swipeEnd(sharedSwipeData);
            }
            if (endClick != null)
                endClick(d.curPos, d.begunOnUI);
        }

        /// <summary>
        /// Ends the swipe owned by this finger without removing the finger; PinchDetector calls it
        /// when a second finger turns a swipe into a two-finger gesture.
        /// </summary>
        void StopSwipe(TouchData d)
        {
            if (d == null) return;
            if (swipeId == d.fingerId) // swipe stop
            {
                swipeId = FREE_ID;
                if (swipeEnd != null)
                    swipeEnd(sharedSwipeData);
            }
        }
        /// <summary>
        /// Font size in percent of screen height; screenPos below is the label's top-left corner in
        /// percent of screen width and height.
        /// </summary>
        [ConditionalHideAttribute("enableDebug", true)]
        public float fontSize = 3;
        [ConditionalHideAttribute("enableDebug", true)]
        public Color textColor = Color.black;
        [ConditionalHideAttribute("enableDebug", true)]
        public Vector2 screenPos = new Vector2(1, 1);

        /// <summary>
        /// Draws the debug overlay: Shift+D shows a label with the gesture flags and a coloured
        /// marker per finger, and Shift+V lists the tracked fingerIds.
        /// </summary>
        void OnGUI()
        {
            if (!enableDebug)
                return;
            if (showDebug)
            {
                // Style and label rectangle are built on the first draw only, so later changes to
                // fontSize, textColor, screenPos or the screen size are not picked up.
                if (textStyle == null)
                {
                    textStyle = new GUIStyle(GUI.skin.label);
                    textStyle.normal.textColor = textColor;
                    // E.g. fontSize 3 on a 1080-pixel-high screen gives (int)32.4 = 32.
                    textStyle.fontSize = (int)(Screen.height * fontSize / 100f);
                    labelRect = new Rect(screenPos.x * Screen.width / 100f, screenPos.y * Screen.height / 100f, Screen.width, Screen.height);
                }
                GUI.Label(labelRect, string.Format("drag1 {0} drag2 {1} pinch {2} drag3 {3}", isSwipeActive, drag, pinch, drag3), textStyle);

                // Each marker is a square 10% of the screen height wide, centred on the finger.
                float r = 0.1f * Screen.height;
                Rect dbgRect = new Rect(-r, -r, r, r);
                for (int i = 0; i < data.Count; i++)
                {
                    var d = data[i];
                    // Viewport y grows upwards while GUI y grows downwards, hence the 1 - y flip.
                    dbgRect.center = new Vector2(d.curPos.x * Screen.width, (1 - d.curPos.y) * Screen.height);
                    int id = GetCleanId(d.fingerId);
                    // The modulo keeps the index within the five colours, e.g. fingerId 6 gets
                    // red.
                    GUI.color = markerColors[id % markerColors.Length];
                    GUI.DrawTexture(dbgRect, debugMarker);
                }
                GUI.color = Color.white;
            }
            if (verbose)
            {
                Rect r = new Rect(0, 0, Screen.width, 40);
                for (int i = 0; i < data.Count; i++)
                {
                    GUI.Label(r, "touch " + data[i].fingerId);
                    r.y += 40;
                }
            }
        }


        /// <summary>
        /// Runs once per frame after all touch and mouse input and drives the multi-finger gestures
        /// from the first two entries of data. It first ends any gesture whose fingers are gone or
        /// whose finger count no longer fits. It then advances the running gesture. When none runs
        /// and two or more fingers are down, it starts one: a three-finger drag for more than two
        /// fingers, otherwise a drag or a pinch depending on finger distance.
        /// </summary>
        void PinchDetector()
        {
            TouchData tA = GetTouchData(pinchIdA);
            TouchData tB = GetTouchData(pinchIdB);
            if (pinch)
            {
                // A pinch ends when either finger lifts or a third finger joins; drag below
                // follows the same rule, while drag3 ends when fewer than three fingers remain.
                if (tA == null || tB == null || data.Count > 2)
                {
                    pinch = false;
                    if (pinchEnd != null)
                        pinchEnd(sharedPinchData);
                }
            }
            if (drag)
            {
                if (tA == null || tB == null || data.Count > 2)
                {
                    drag = false;
                    if (dragEnd != null)
                        dragEnd();
                }
            }
            if (drag3)
            {
                if (tA == null || tB == null || data.Count < 3)
                {
                    drag3 = false;
                    if (drag3End != null)
                        drag3End();
                }
            }
            // After an end above, the flags are false, so the start branch can open a new gesture
            // in the same frame, e.g. a pinch ended by a third finger becomes a three-finger drag
            // at once.
            if (pinch)
            {
                // update pinch data
                sharedPinchData.posA = tA.curPos;
                sharedPinchData.posB = tB.curPos;
                if (pinchMove != null)
                    pinchMove(sharedPinchData);
            }
            else if (drag) // currently dragging
            {
                // update pinch positions for panning optimisation
                sharedPinchData.posA = tA.curPos;
                sharedPinchData.posB = tB.curPos;
                // compare scale change with tolerance
                float keepDrag = Mathf.Abs(sharedPinchData.scaleFactor - 1f);
                if (sharedPinchData.curLen >= DragMaxDistance || keepDrag >= ScaleChangeTolerance)
                {
                    drag = false;
                    if (dragEnd != null)
                        dragEnd();
                    pinch = true;
                    if (pinchBegin != null)
                        pinchBegin(sharedPinchData);
                }
                else
                {
                    // The drag reports the midpoint of the two fingers as the swipe position;
                    // startHitData and hitData are left unchanged.
                    sharedSwipeData.prevPos = sharedSwipeData.curPos;
                    sharedSwipeData.curTime = Time.time;
                    sharedSwipeData.curPos = sharedPinchData.center;
                    sharedSwipeData.curOnUI = sharedSwipeData.begunOnUI;
                    if (dragMove != null)
                        dragMove(sharedSwipeData);
                }
            }
            else if (drag3) // currently 3 fingers dragging
            {
                // update pinch positions for panning optimisation
                sharedPinchData.posA = tA.curPos;
                sharedPinchData.posB = tB.curPos;

                sharedSwipeData.prevPos = sharedSwipeData.curPos;
                sharedSwipeData.curTime = Time.time;
                sharedSwipeData.curPos = sharedPinchData.center;
                sharedSwipeData.curOnUI = sharedSwipeData.begunOnUI;
                if (drag3Move != null)
                    drag3Move(sharedSwipeData);

            }
            else if ((data.Count >= 2) && !anyDrag) // start dragging or pinching
            {
                // data is in press order, so the two earliest fingers still down become the
                // gesture fingers.
                tA = data[0];
                tB = data[1];
                // A running single-finger swipe is ended first, so its swipeEnd comes before the
                // new gesture's begin event.
                if (isSwipeActive)
                {
                    StopSwipe(tA);
                    StopSwipe(tB);
                }
                // update new pinch data
                sharedPinchData.begunOnUI = tA.begunOnUI || tB.begunOnUI;
                sharedPinchData.startPosA = sharedPinchData.posA = tA.curPos;
                sharedPinchData.startPosB = sharedPinchData.posB = tB.curPos;
                pinchIdA = tA.fingerId;
                pinchIdB = tB.fingerId;
                // More than two fingers always mean a three-finger drag, whatever their spacing.
                if (data.Count > 2)
                {
                    drag3 = true;
                    sharedSwipeData.begunOnUI = sharedSwipeData.curOnUI = tA.begunOnUI || tB.begunOnUI;
                    sharedSwipeData.startTime = Time.time;
                    sharedSwipeData.startPos = sharedSwipeData.prevPos = sharedSwipeData.curPos = sharedPinchData.center;
                    if (drag3Begin != null)
                        drag3Begin(sharedPinchData.center, sharedPinchData.begunOnUI);
                }
                else if (sharedPinchData.curLen < DragMaxDistance)
                {
                    // Starting a drag resets the swipe timing and all swipe positions to the
                    // midpoint, so the first dragMove measures from there.
                    drag = true;
                    sharedSwipeData.begunOnUI = sharedSwipeData.curOnUI = tA.begunOnUI || tB.begunOnUI;
                    sharedSwipeData.startTime = Time.time;
                    sharedSwipeData.startPos = sharedSwipeData.prevPos = sharedSwipeData.curPos = sharedPinchData.center;
                    if (dragBegin != null)
                        dragBegin(sharedPinchData.center, sharedPinchData.begunOnUI);
                }
                else
                {
                    pinch = true;
                    if (pinchBegin != null)
                        pinchBegin(sharedPinchData);
                }
            }

        }

        /// <summary>
        /// Handles this frame's touches, then the debug key toggles, then mouse emulation when no
        /// touch exists, and finally PinchDetector, so gesture detection sees this frame's
        /// positions.
        /// </summary>
        void Update()
        {
            int i;
            // Canceled is handled like Ended. Other phases, including Stationary, go to
            // onTouchMove.
            for (i = 0; i < Input.touchCount; i++)
            {
                Touch t = Input.GetTouch(i);
                // Converted to viewport units here; everything downstream works in 0..1
                // coordinates.
                var p = Camera.main.ScreenToViewportPoint(t.position);
                switch (t.phase)
                {
                    case TouchPhase.Began: onTouchBegin(t.fingerId, p); break;
                    case TouchPhase.Ended: onTouchEnd(t.fingerId, p); break;
                    case TouchPhase.Canceled: onTouchEnd(t.fingerId, p); break;
                    default: onTouchMove(t.fingerId, p); break;
                }
            }
            if (enableDebug)
            {
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.D))
                    showDebug = !showDebug;
                if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.V))
                    verbose = !verbose;
            }

            // follows an emulation mouse+keyboard to simulate touch events
            if (Input.touchCount == 0)
            {
                // Comparing prevPressed with pressed gives the press and release edges for every
                // emulated finger.
                bool prevPressed = pressed;
                PointerEventData.InputButton m = PointerEventData.InputButton.Left;
                // Right wins over middle and middle over left when several buttons are down; the
                // choice is saved in prevMouseId at the press, so moves and the release report the
                // same button.
                if (Input.GetMouseButton(1)) m = PointerEventData.InputButton.Right;
                else if (Input.GetMouseButton(2)) m = PointerEventData.InputButton.Middle;
                pressed = Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
                Vector2 mousePos = Camera.main.ScreenToViewportPoint(Input.mousePosition);
                // Both are false when enableEmulation is off, which also ends any emulated finger
                // still down. The default lists hold Mouse1 and Mouse2, so holding the right or
                // middle button alone emulates a drag or a pinch.
                bool pinchKeysPressed = enableEmulation && pinchEmulateKeys.Any(x => Input.GetKey(x)); // check if some key for pinch emulation is down
                bool dragKeysPressed = enableEmulation && dragEmulateKeys.Any(x => Input.GetKey(x)); // check if some key for drag emulation is down

                // emulate pinch using 2 fake fingers (MOUSE_2_ID and MOUSE_3_ID are virtual fingerIds)
                if (pinchKeysPressed)
                {
                    // The pinch finger is placed once at the press and never moved, so moving the
                    // mouse changes the distance to it. With the default DragMaxDistance of 0.3,
                    // the 0.2 spacing first starts a drag, which becomes a pinch once the distance
                    // changes by the tolerance.
                    if (pressed && !prevPressed)
                        onTouchBegin(MOUSE_2_ID, mousePos + START_PINCH_OFFSET);
                    else if (!pressed && GetTouchData(MOUSE_2_ID) != null)
                        onTouchEnd(MOUSE_2_ID, mousePos + START_PINCH_OFFSET);
                }
                else
                {
                    if (GetTouchData(MOUSE_2_ID) != null)
                        onTouchEnd(MOUSE_2_ID, mousePos + START_PINCH_OFFSET);
                }

                // emulate 2 fingers drag using 2 fake finger (MOUSE_2_ID and MOUSE_3_ID are virtual fingerIds)
                if (dragKeysPressed)
                {
                    // The drag finger follows the mouse at DRAG_OFFSET on every held frame, so the
                    // spacing stays fixed and the gesture stays a drag; with keys from both lists
                    // held, three fingers are down and PinchDetector starts a three-finger drag.
                    if (pressed && !prevPressed)
                        onTouchBegin(MOUSE_3_ID, mousePos + DRAG_OFFSET);
                    else if (pressed)
                    {
                        if (GetTouchData(MOUSE_3_ID) != null)
                            onTouchMove(MOUSE_3_ID, mousePos + DRAG_OFFSET);
                    }
                    else if (GetTouchData(MOUSE_3_ID) != null)
                        onTouchEnd(MOUSE_3_ID, mousePos + DRAG_OFFSET);
                }
                else
                {
                    if (GetTouchData(MOUSE_3_ID) != null)
                        onTouchEnd(MOUSE_3_ID, mousePos + DRAG_OFFSET);
                }

                // The real mouse acts as finger MOUSE_ID; it is handled after the emulated
                // fingers, so on a press frame data holds them ahead of it.
                if (pressed && !prevPressed)
                {
                    prevMouseId = m;
                    onTouchBegin(MOUSE_ID, mousePos, m);
                }
                else if (!pressed & prevPressed)
                {
                    if (GetTouchData(MOUSE_ID) != null)
                        onTouchEnd(MOUSE_ID, mousePos, prevMouseId);
                }
                else if (pressed && GetTouchData(MOUSE_ID) != null)
                    onTouchMove(MOUSE_ID, mousePos, prevMouseId);
            }

            PinchDetector();
        }
        /// <summary>
        /// Mouse button chosen at the last press, passed to the moves and release of MOUSE_ID.
        /// </summary>
        PointerEventData.InputButton prevMouseId;
        [Header("DEBUG")]
        [Tooltip("Enable debug mode.\nIn debug mode Shift+D enable graphic feedback for touches.")]
        public bool enableDebug = false;
        /// <summary>
        /// Both toggled in Update by Shift+D and Shift+V, only while enableDebug is set.
        /// </summary>
        bool showDebug = false;
        bool verbose = false;

        [Header("KEY MAPPINGS")]
        [Tooltip("Enable keys to emulate multi finger events using a mouse")]
        public bool enableEmulation = true;
        public List<KeyCode> dragEmulateKeys = new List<KeyCode> { KeyCode.Mouse1, KeyCode.LeftControl, KeyCode.RightControl };
        public List<KeyCode> pinchEmulateKeys = new List<KeyCode> { KeyCode.Mouse2, KeyCode.LeftAlt, KeyCode.RightAlt };

        [Tooltip("Enable Hit events even if nothing is hit")]
        public bool enableNullHit = false;
        [ConditionalHide("enableDebug", true)]
        public Texture2D debugMarker;

        [Tooltip("Ignore touches when started over an UI object")]
        public bool ignoreTouchOnUI;

        /// <summary>
        /// Marker colour per finger, indexed by GetCleanId modulo the array length.
        /// </summary>
        Color[] markerColors = { Color.white, Color.red, Color.green, Color.blue, Color.black };
        GUIStyle textStyle;
        Rect labelRect;
        /// <summary>
        /// Reused by CustomIsPointerOverUIObject across calls.
        /// </summary>
        List<RaycastResult> uiRaycastResults = new List<RaycastResult>();
    }
}
