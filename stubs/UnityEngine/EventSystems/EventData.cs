// Stand-in for the Unity engine's UI event data: BaseEventData, PointerEventData and RaycastResult.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }

        // No raycaster runs, so no camera took part: as on a screen-space overlay canvas.
        public Camera enterEventCamera => null;
        public Camera pressEventCamera => null;
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}
