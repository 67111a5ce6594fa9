/*
 * Lets the user drag a UI panel around its parent canvas, keeps it inside the canvas edges, and
 * saves its position between sessions. Awake restores the saved local position from PlayerPrefs,
 * Start snaps it back inside the canvas, and OnDisable writes it back. While dragging, OnBeginDrag
 * records where the panel was grabbed and OnDrag moves it. After each move, ClampToWindow works
 * out which edges the panel crosses and FixPosition pushes it back against those edges. The four
 * clamp flags carry state from ClampToWindow to FixPosition, so ClampToWindow must run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DraggableBase : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    public GameObject panelToMove;
    /// <summary>
    /// Prefix for the two PlayerPrefs keys, playerPrefName + "_X" and + "_Y", so each panel needs
    /// its own value to avoid sharing a saved position.
    /// </summary>
    public string playerPrefName = "DraggablePanel";
    /// <summary>
    /// Grab point inside the panel, in the panel's local space, set in OnBeginDrag.
    /// </summary>
    private Vector2 pointerOffset;
    private RectTransform canvasRectTransform;
    private RectTransform panelRectTransform;
    /// <summary>
    /// Edge flags set by ClampToWindow and read by FixPosition; left/right and top/bottom are
    /// handled in separate if/else chains.
    /// </summary>
    bool clampedToLeft = false;
    bool clampedToRight = false;
    bool clampedToTop = false;
    bool clampedToBottom = false;

    private void Awake()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        // Without a parent Canvas both RectTransforms stay null, and the drag handlers and the
        // save step return early.
        if (canvas != null)
        {
            canvasRectTransform = canvas.transform as RectTransform;
            panelRectTransform = panelToMove.transform as RectTransform;
            // Missing keys default to 0, so the panel starts at local (0, 0) until a position has
            // been saved.
            panelRectTransform.localPosition = new Vector3(PlayerPrefs.GetFloat(playerPrefName + "_X",0), PlayerPrefs.GetFloat(playerPrefName + "_Y",0), 0);
        }
    }

    public void Start()
    {
        // Clears any flags so the restored position is checked from scratch and pulled back inside
        // a canvas that may now be smaller.
        clampedToLeft = false;
        clampedToRight = false;
        clampedToTop = false;
        clampedToBottom = false;
        ClampToWindow();
        FixPosition();
    }

    private void OnDisable()
    {
        SetPlayerPrefsPositionsPanel();
    }

    private void SetPlayerPrefsPositionsPanel()
    {
        if (panelRectTransform == null) return;
        PlayerPrefs.SetFloat(playerPrefName + "_X", panelRectTransform.localPosition.x);
        PlayerPrefs.SetFloat(playerPrefName + "_Y", panelRectTransform.localPosition.y);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (panelRectTransform == null)
            return;
        // Subtracting this offset in OnDrag keeps the panel from jumping so that its pivot sits
        // under the pointer.
        panelRectTransform.SetAsLastSibling(); // Move the panel to the top of the Hierarchy
        RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform, eventData.position, eventData.pressEventCamera, out pointerOffset);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (panelRectTransform == null)
            return;

        Vector2 pointerPosition;
        // The panel only moves when the pointer maps onto the canvas plane.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, eventData.position, eventData.pressEventCamera, out pointerPosition))
        {
            panelRectTransform.localPosition = pointerPosition - pointerOffset;
            ClampToWindow();
            FixPosition();
        }
    }

    /// <summary>
    /// Moves the panel so the crossed edge sits flush with the canvas edge, taking pivot into
    /// account; e.g. canvas width 1920, panel width 400, pivot.x 0.5 gives right x = 960 - 200 =
    /// 760 and left x = -760.
    /// </summary>
    private void FixPosition()
    {
        Vector2 localPointerPosition = panelRectTransform.localPosition;
        if (clampedToRight)
        {
            localPointerPosition.x = (canvasRectTransform.rect.width * 0.5f) - (panelRectTransform.rect.width * (1 - panelRectTransform.pivot.x));
        }
        else if (clampedToLeft)
        {
            localPointerPosition.x = -(canvasRectTransform.rect.width * 0.5f) + (panelRectTransform.rect.width * panelRectTransform.pivot.x);
        }

        if (clampedToTop)
        {
            localPointerPosition.y = (canvasRectTransform.rect.height * 0.5f) - (panelRectTransform.rect.height * (1 - panelRectTransform.pivot.y));
        }
        else if (clampedToBottom)
        {
            localPointerPosition.y = -(canvasRectTransform.rect.height * 0.5f) + (panelRectTransform.rect.height * panelRectTransform.pivot.y);
        }

        panelRectTransform.localPosition = localPointerPosition;
    }

    private void ClampToWindow()
    {
        Vector3[] canvasCorners = new Vector3[4];
        Vector3[] panelCorners = new Vector3[4];

        // World corners come in the order bottom-left, top-left, top-right, bottom-right, so index
        // 0 gives the minimum and index 2 the maximum.
        canvasRectTransform.GetWorldCorners(canvasCorners);
        panelRectTransform.GetWorldCorners(panelCorners);

        // Clamp to right
        if (panelCorners[2].x > canvasCorners[2].x)
        {
            if(!clampedToRight)
                clampedToRight = true;
        }
        else if (clampedToRight)
        {
            clampedToRight = false;
        }
        // Clamp to left
        else if (panelCorners[0].x < canvasCorners[0].x)
        {
            if (!clampedToLeft)
                clampedToLeft = true;
        }
        else if (clampedToLeft)
        {
            clampedToLeft = false;
        }

        // Clamp to top
        if(panelCorners[2].y > canvasCorners[2].y)
        {
            if(!clampedToTop)
                clampedToTop = true;
        }
        else if (clampedToTop)
        {
            clampedToTop = false;
        }
        // Clamp to bottom
        else if (panelCorners[0].y < canvasCorners[0].y)
        {
            if(!clampedToBottom)
                clampedToBottom = true;
        }
        else if (clampedToBottom)
        {
            clampedToBottom = false;
        }
    }
}
