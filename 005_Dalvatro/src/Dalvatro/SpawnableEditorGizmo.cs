/*
 * Move handle for a Spawnable2DButton in the step editor, which also shows that button's move and
 * resize gizmos while the button inspector has it open. Start subscribes to the inspector's open
 * and close events, and OnDestroy unsubscribes while the EditorManager is still valid. On open,
 * the gizmos show only if the inspected command's uid matches this button's, so opening another
 * button hides them. Dragging first opens the inspector for this button, then sets
 * positionData.position to the pointer as a percent of the manager's parent, rounded to one
 * decimal.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Dorlenia;

namespace Dalvatro
{
    public class SpawnableEditorGizmo : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        [SerializeField]
        private Spawnable2DButton spawnableButton;
        [SerializeField]
        private GameObject moveGizmo;
        [SerializeField]
        private GameObject resizeGizmos;

        private RectTransform rectTransform;
        /// <summary>
        /// Pointer position inside this handle at drag start, subtracted on each drag so the
        /// grabbed point stays under the pointer.
        /// </summary>
        private Vector2 pointerOffset = Vector2.zero;

        private void Start()
        {
            rectTransform = GetComponent<RectTransform>();
            // Gizmos start hidden until the inspector opens for this button.
            HideGizmos();
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.onOpenInspector += OnOpenInspector;
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.onCloseInspector += HideGizmos;
        }

        private void OnDestroy()
        {
            // Unsubscribes only while an EditorManager exists, so teardown does not reach for a
            // missing instance.
            if (SingleAccessPoint<EditorManager>.instanceIsValid)
            {
                SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.onOpenInspector -= OnOpenInspector;
                SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.onCloseInspector -= HideGizmos;
            }
        }

        public void OpenInspector()
        {
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.Open(spawnableButton.command);
        }

        private void OnOpenInspector(Button2DCommand pos2D)
        {
            // Matching is by uid, not by reference, so a different command object with the same
            // uid also shows the gizmos.
            if (spawnableButton.command.uid == pos2D.uid)
                ShowGizmos();
            else
                HideGizmos();
        }

        private void ShowGizmos()
        {
            if (moveGizmo != null)
                moveGizmo.SetActive(true);

            if (resizeGizmos != null)
                resizeGizmos.SetActive(true);
        }

        private void HideGizmos()
        {
            if (moveGizmo != null)
                moveGizmo.SetActive(false);

            if (resizeGizmos != null)
                resizeGizmos.SetActive(false);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The inspector is opened on this button's command first, so the RefreshUI calls made
            // during the drag refer to this button.
            OpenInspector();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out pointerOffset);
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Marked dirty on every drag event, even one where the pointer cannot be mapped.
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            Vector2 localPointerPosition;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(spawnableButton.manager.parent, eventData.position, eventData.pressEventCamera, out localPointerPosition))
            {
                // Example: grabbing 15 units right of the pivot and moving the pointer to x=215
                // puts the centre at x=200.
                Vector2 newCenter = localPointerPosition - pointerOffset;
                Vector2 percentCenter = spawnableButton.manager.LocalToPercentPoint(newCenter);
                // Rounded to one decimal, e.g. 33.27 becomes 33.3, so stored positions move in 0.1
                // percent steps.
                percentCenter.x = (float)System.Math.Round(percentCenter.x, 1);
                percentCenter.y = (float)System.Math.Round(percentCenter.y, 1);
                spawnableButton.positionData.position = percentCenter;
                spawnableButton.SetLook();
                Dorlenia.SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.editButtonInspector.RefreshUI();
            }
        }
    }
}
