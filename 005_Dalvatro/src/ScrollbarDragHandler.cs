/*
 * Forwards the EventSystem's begin-drag and end-drag callbacks on this object to the plain
 * onBeginDrag and onEndDrag events, without the event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dorlenia;

public class ScrollbarDragHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler {

	public event VoidEvent onBeginDrag;
	public event VoidEvent onEndDrag;

 
    public void OnBeginDrag(PointerEventData eventData) {
        if(onBeginDrag!=null) { onBeginDrag(); }
    }
 
    public void OnEndDrag(PointerEventData eventData) {
        if(onEndDrag!=null) { onEndDrag(); }
    }
}
