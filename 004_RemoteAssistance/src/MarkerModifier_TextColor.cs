/*
 * Cycles the edited label's text color through the colors list, one step per press.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RemoteAssistance {
    public class MarkerModifier_TextColor : MarkerEditorModifier, IPointerDownHandler {

        public int selectedColorIndex;
        public new List<Color> colors = new List<Color>();
        
        public void OnPointerDown(PointerEventData eventData) {

            // Wraps back to index 0 after the last entry. An empty list makes the int modulo
            // throw.
            selectedColorIndex = (selectedColorIndex + 1) % colors.Count;

            ((Label)markerEditorManager.marker).SetTextColor(colors[selectedColorIndex]);
        }
    }
}
