/*
 * Switches the local camera texture between a full-screen container and a minimized container. In
 * the minimized state, the container can be dragged within the canvas, and tapping it shows an
 * extra UI for a limited time. Awake builds the pointer handlers at runtime, so the scene needs no
 * listener component on the dragged object. StartMinimizedCamera and StopMinimizedCamera move the
 * same texture Transform between the two parents. The drag handlers and the tap handler share the
 * isDragging flag. The tap UI's lifetime is a single coroutine tracked in clickUICoroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Dalvatro
{
    public class MinimizedCameraRA : MonoBehaviour
    {
        [SerializeField] GameObject fullScreenScreenContainer;
        [SerializeField] GameObject minimizedScreenContainer;

        [SerializeField] Transform textureToMove;
        [SerializeField] Transform fullScreenTextureParent;
        [SerializeField] Transform minimizedScreenTextureParent;

        /// <summary>
        /// Cámara minimizada
        /// </summary>
        [Space]
        [SerializeField] RectTransform objectToDrag;

        [SerializeField] GameObject clickUIContainer;
        [SerializeField] float expirationCloseClickUI = 5f;

        Canvas canvas;
        RectTransform canvasRect;
        Coroutine clickUICoroutine;

        private Vector2 pointerOffset;
        private bool isDragging;


        private void Awake()
        {
            // objectToDrag must sit under a Canvas, because the clamp below reads the canvas size
            // and scaleFactor.
            canvas = objectToDrag.GetComponentInParent<Canvas>();
            canvasRect = canvas.GetComponent<RectTransform>();

            //drag//
            EventTrigger trigger = objectToDrag.gameObject.AddComponent<EventTrigger>();

            EventTrigger.Entry entryDrag = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
            // EventTrigger hands over BaseEventData, which is cast to PointerEventData so the
            // handlers can read the pointer position.
            entryDrag.callback.AddListener((eventData) => { OnBeginDrag((PointerEventData)eventData); });
            trigger.triggers.Add(entryDrag);

            EventTrigger.Entry entryDrop = new EventTrigger.Entry { eventID = EventTriggerType.Drag };
            entryDrop.callback.AddListener((eventData) => { OnDrag((PointerEventData)eventData); });
            trigger.triggers.Add(entryDrop);

            //tap//
            EventTrigger.Entry entryClick = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
            entryClick.callback.AddListener((eventData) => { OnPointerClick((PointerEventData)eventData); });
            trigger.triggers.Add(entryClick);
        }

        public void StartMinimizedCamera()
        {
            fullScreenScreenContainer.SetActive(false);
            minimizedScreenContainer.SetActive(true);
            // Passing false keeps the texture's local layout relative to its new parent instead of
            // its world position. Making it the first sibling draws it behind the other children
            // of the minimized parent.
            textureToMove.SetParent(minimizedScreenTextureParent, false);
            textureToMove.SetAsFirstSibling();
        }

        public void StopMinimizedCamera()
        {
            // Resets the dragged window to its anchor, so the next minimize starts there and not
            // where the last drag left it.
            objectToDrag.anchoredPosition = Vector3.zero;
            HideClickUI();
            fullScreenScreenContainer.SetActive(true);
            minimizedScreenContainer.SetActive(false);
            textureToMove.SetParent(fullScreenTextureParent, false);
        }

        // Drag
        private void OnBeginDrag(PointerEventData eventData)
        {
            // Stores where inside the object the pointer grabbed it. For example, with the object
            // at (100,100) and the pointer at (110,95), the offset is (10,-5).
            pointerOffset = eventData.position - (Vector2)objectToDrag.position;
            isDragging = true;
        }

        private void OnDrag(PointerEventData eventData)
        {
            // Subtracting the grab offset keeps that point under the pointer. With offset (10,-5),
            // a pointer at (200,200) places the object at (190,205) before clamping.
            Vector3 pointer = eventData.position - pointerOffset;
            pointer = ClampInsideScreen(pointer);
            objectToDrag.position = pointer;
        }

        private void OnPointerClick(PointerEventData eventData)
        {
            // A click that arrives while isDragging is set only clears the flag. The first click
            // after a drag therefore does not open the tap UI.
            if (isDragging)
            {
                // End drag
                isDragging = false;
                return;
            }

            // Mostrar UI
            if (clickUICoroutine != null) StopCoroutine(clickUICoroutine);
            // Any running countdown is stopped first, so a repeated tap restarts the full timer
            // and does not leave two coroutines running.
            clickUICoroutine = StartCoroutine(CountdownCloseBackground());
        }

        private Vector2 ClampInsideScreen(Vector2 position)
        {
            // The rect size is multiplied by scaleFactor to compare it with the pointer-based
            // position in screen pixels.
            float canvasWidth = ((canvasRect.rect.width * canvas.scaleFactor));
            float canvasHeight = ((canvasRect.rect.height * canvas.scaleFactor));

            // Obtener el ancho y alto de la imagen (considerando el tamaño del RectTransform)
            float imageWidth = objectToDrag.rect.width * 0.5f * canvas.scaleFactor;
            float imageHeight = objectToDrag.rect.height * 0.5f * canvas.scaleFactor;

            // Limitar el movimiento dentro de los límites del Canvas
            if (position.x + imageWidth > canvasWidth)
            {
                position.x = canvasWidth - imageWidth;
            }
            else if (position.x - imageWidth < 0)
            {
                position.x = imageWidth;
            }

            if (position.y + imageHeight > canvasHeight)
            {
                position.y = canvasHeight - imageHeight;
            }
            else if (position.y - imageHeight < 0)
            {
                position.y = imageHeight;
            }

            return position;
        }

        IEnumerator CountdownCloseBackground() {
            clickUIContainer.SetActive(true);
            float timer = Time.time + expirationCloseClickUI;
            while (Time.time < timer) {
                // Pressing the mouse button outside the minimized window ends the countdown early.
                // Presses inside it are ignored here, because those go through the tap handler.
                if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(objectToDrag, Input.mousePosition)) {
                    HideClickUI();
                }
                yield return null;
            }
            clickUIContainer.SetActive(false);
        }

        void HideClickUI() {
            // StopCoroutine can be called from inside the countdown itself, which ends that
            // coroutine.
            if (clickUICoroutine != null) StopCoroutine(clickUICoroutine);
            clickUIContainer.SetActive(false);
        }
    }
}
