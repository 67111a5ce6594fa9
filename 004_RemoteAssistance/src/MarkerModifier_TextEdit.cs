/*
 * When pressed, focuses the label's text field, finding the label through a LabelEditorManager on
 * a parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RemoteAssistance {
    public class MarkerModifier_TextEdit : MarkerEditorModifier, IPointerDownHandler {

        public GameObject popupPrefab;
        public void OnPointerDown(PointerEventData eventData) {

            Debug.Log("Selected text edit");

            var tmp = (GetComponentInParent<LabelEditorManager>().marker as Label).labelText;
            tmp.Select();
        }
    }
}
