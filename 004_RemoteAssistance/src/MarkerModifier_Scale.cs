/*
 * Resizes the edited marker while it is dragged. Each drag event projects the mouse movement onto
 * one axis of the marker, chosen by rotOffset, and passes the resulting width and height change to
 * EditSize.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RemoteAssistance {


    public class MarkerModifier_Scale : MarkerEditorModifier,
        IDragHandler, IPointerDownHandler {

        private Vector2 startPos = Vector2.zero;
        /// <summary>
        /// Degrees added to the marker's z rotation to choose the drag axis: 0 changes only the
        /// width and 90 only the height.
        /// </summary>
        public float rotOffset;

        // To fix issues where the image resizer only works in one direction
        public void OnDrag(PointerEventData eventData) {

            // Project to local object space
            var differenceY = Input.mousePosition.y - startPos.y;
            var differenceX = Input.mousePosition.x - startPos.x;

            var rotZ = (markerRect.eulerAngles.z + rotOffset) * Mathf.Deg2Rad;
            // This is the movement along the rotated axis, e.g. with rotZ 0 a move of (10, 5)
            // gives 10.
            float projection = Mathf.Cos(rotZ) * differenceX + Mathf.Sin(rotZ) * differenceY;

            var xScale = projection * Mathf.Abs(Mathf.Cos(rotOffset * Mathf.Deg2Rad));
            var yScale = projection * Mathf.Abs(Mathf.Sin(rotOffset * Mathf.Deg2Rad));

            markerEditorManager.marker.EditSize(new Vector2(xScale, yScale));

            // Resetting the start point makes the next event use only the movement since this one.
            startPos = Input.mousePosition;
        }

        public void OnPointerDown(PointerEventData eventData) {
            startPos = Input.mousePosition;
        }
    }
}
