/*
 * Reports slider interaction as events that carry the Slider's current value: the start and end of
 * a drag, and a click, meaning a press and release at the exact same pointer position. When
 * triggerEndDragOnPointerUp is on, such a click also raises onEndDrag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Dorlenia.UI;
 
[RequireComponent(typeof(Slider))]
public class SliderDragHandler : MonoBehaviour,IBeginDragHandler,IEndDragHandler,IPointerDownHandler,IPointerUpHandler {

    public event FloatEventHandler onBeginDrag;
    public event FloatEventHandler onEndDrag;
    public event FloatEventHandler onClick;

    public bool triggerEndDragOnPointerUp = true;

    float SliderValue => gameObject.GetComponent<Slider>().value;

    /// <summary>
    /// The press position, kept until release; null means no press is being tracked.
    /// </summary>
    Vector2? pointerPosition;
 
    public void OnBeginDrag(PointerEventData eventData) {
        if(onBeginDrag!=null) { onBeginDrag(SliderValue); }
    }
 
    public void OnEndDrag(PointerEventData eventData) {
        if(onEndDrag!=null) { onEndDrag(SliderValue); }
    }

    public void OnPointerDown(PointerEventData eventData) {
        pointerPosition = eventData.position;
    }

    public void OnPointerUp(PointerEventData eventData) {
        // Positions must be exactly equal, so any pointer movement between press and release stops
        // the press from counting as a click.
        if(pointerPosition!=null && eventData.position==pointerPosition) {
            if(onClick!=null) { onClick(SliderValue); }

            if(triggerEndDragOnPointerUp) {
                OnEndDrag(eventData);
            }
        }
        pointerPosition = null;
    }
}
