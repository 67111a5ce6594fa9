/*
 * Raises onRightClick when the right mouse button is pressed over this object, acting on press
 * rather than release; other buttons are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static UnityEngine.EventSystems.PointerEventData;

namespace Dorlenia.UI {
    public class RightClickButton : MonoBehaviour, IPointerDownHandler {
    
        public UnityEngine.Events.UnityEvent onRightClick;
    
        public void OnPointerDown(PointerEventData eventData) {
            if (eventData.button == InputButton.Right && onRightClick != null) {
                onRightClick.Invoke();
            }
        }
    }
}
