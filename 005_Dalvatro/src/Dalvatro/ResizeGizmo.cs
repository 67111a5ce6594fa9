/*
 * Drag handle that resizes a Spawnable2DButton on one axis or both, storing the size as a percent
 * of the manager's parent area. Begin-drag records the grab point inside the handle and the
 * button's local position. Each drag maps the pointer into the parent's space, takes the absolute
 * distance from that position, converts it to percent, doubles it, and writes it to positionData,
 * then refreshes the button and the button inspector. A CanvasGroup shows the handle on hover or
 * drag and hides it otherwise, using the two flags to choose the alpha when either ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dorlenia;

namespace Dalvatro
{
    public class ResizeGizmo : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Axis { X, Y, Both } 
        [SerializeField]
        private Spawnable2DButton spawnableButton;
        [SerializeField]
        private Axis axis;
        [SerializeField]
        private CanvasGroup group;

        private RectTransform rectTransform;
        private RectTransform spawnableRectTransform;
        /// <summary>
        /// Pointer position inside the handle's own rect at drag start. It is subtracted on each
        /// drag, so the grab point, not the handle's pivot, tracks the pointer.
        /// </summary>
        private Vector2 pointerOffset = Vector2.zero;
        /// <summary>
        /// The button's localPosition at drag start; the size is measured as the distance from this
        /// point.
        /// </summary>
        private Vector2 localCenter = Vector2.zero;

        private bool dragging;
        private bool mouseInside;

        private void Start() {
            rectTransform = GetComponent<RectTransform>();
            spawnableRectTransform = spawnableButton.GetComponent<RectTransform>();
        }

        public void OnPointerEnter(PointerEventData eventData) {
            mouseInside = true;
            if (group != null)
                group.alpha = 1f; 
        }

        public void OnPointerExit(PointerEventData eventData) {
            mouseInside = false;
            // While a drag is under way the handle stays visible even after the pointer leaves;
            // OnEndDrag hides it then.
            if (group != null)
                group.alpha = dragging ? 1f : 0f;
        }

         /// <summary>
         /// Each enable starts hidden and not dragging, so flags left from before the object was
         /// disabled do not carry over.
         /// </summary>
         private void OnEnable() {
            dragging = false;
            mouseInside = false;
            if (group != null)
                group.alpha = 0f;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out pointerOffset);
            localCenter = spawnableRectTransform.localPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Marked dirty on every drag event, even one where the pointer cannot be mapped.
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            if (group != null)
                group.alpha = 1f;

            Vector2 localPointerPosition;
            // Returns false when the point cannot be projected onto the parent's plane; that event
            // then changes nothing.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(spawnableButton.manager.parent, eventData.position, eventData.pressEventCamera, out localPointerPosition))
            {
                // Example: a pointer at (130,40), an offset of (10,0) and a centre of (20,40) give
                // (100,0). Abs keeps dragging past the centre from producing a negative size.
                Vector2 newSize = localPointerPosition - pointerOffset - localCenter;
                newSize.x = Mathf.Abs(newSize.x);
                newSize.y = Mathf.Abs(newSize.y);
                Vector2 percentSize = spawnableButton.manager.LocalToPercentVector(newSize);

                switch (axis)
                {
                    case Axis.X:
                        // Rounded to one decimal, doubled, then clamped to 1..100. A 23.46 percent
                        // half-size becomes 23.5*2 = 47, and a 60 percent half-size becomes 100.
                        percentSize.x = Mathf.Clamp((float)System.Math.Round(percentSize.x, 1) * 2, 1, 100);
                        // The other axis keeps its stored size, so an X handle never changes
                        // height.
                        percentSize.y = spawnableButton.positionData.size.y;
                        break;
                    case Axis.Y:
                        percentSize.x = spawnableButton.positionData.size.x;
                        percentSize.y = Mathf.Clamp((float)System.Math.Round(percentSize.y, 1) * 2, 1, 100);
                        break;
                    case Axis.Both:
                    default:
                        percentSize.x = Mathf.Clamp((float)System.Math.Round(percentSize.x, 1) * 2, 1, 100);
                        percentSize.y = Mathf.Clamp((float)System.Math.Round(percentSize.y, 1) * 2, 1, 100);
                        break;

                }
                
                spawnableButton.positionData.size = percentSize;
                spawnableButton.SetLook();
                SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.RefreshUI();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
            // Stays visible if the pointer is still over the handle when the drag ends.
            if (group != null)
                group.alpha = mouseInside ? 1f : 0f;
        }
    }
}
