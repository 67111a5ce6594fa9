/*
 * Turns the edited marker while it is dragged, using the cursor's angle around the marker's
 * position on screen.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RemoteAssistance {

    public class MarkerModifier_Rotate : MarkerEditorModifier, IDragHandler {

        public void OnDrag(PointerEventData eventData) {

            var dir = Input.mousePosition - Camera.main.WorldToScreenPoint(markerRect.position);
            // Atan2 measures from the right, so subtracting 90 gives 0 for a cursor straight above
            // and -90 for one to the right.
            var angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg - 90;

            markerEditorManager.marker.SetRotation(angle);
        }
    }
}
