// Stand-in for the Unity engine's Selectable (UnityEngine.UI) with its ColorBlock and Navigation: interactable
// state, selection and colour-tint state transitions. Nothing is drawn.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f, fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        [SerializeField] bool m_Interactable = true;
        bool pressed, selected;

        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; UpdateState(true); } }
        public Graphic targetGraphic { get; set; }
        public Image image { get => targetGraphic as Image; set => targetGraphic = value; }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        /// <summary>Interactable, and so are the canvas groups above it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            foreach (CanvasGroup g in GetComponentsInParent<CanvasGroup>())
                if (g.enabled && !g.interactable) return false;
            return true;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        /// <summary>
        /// This never gives Highlighted, since pointer enter and exit are not handled. Unity
        /// highlights a hovered selectable.
        /// </summary>
        protected SelectionState currentSelectionState =>
            !IsInteractable() ? SelectionState.Disabled : pressed ? SelectionState.Pressed : selected ? SelectionState.Selected : SelectionState.Normal;

        protected override void OnEnable() => UpdateState(true);

        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (targetGraphic == null) return;
            ColorBlock c = colors;
            Color tint = state switch
            {
                SelectionState.Highlighted => c.highlightedColor, SelectionState.Pressed => c.pressedColor,
                SelectionState.Selected => c.selectedColor, SelectionState.Disabled => c.disabledColor, _ => c.normalColor
            };
            targetGraphic.CrossFadeColor(tint * c.colorMultiplier, instant ? 0f : c.fadeDuration, true, true);
        }

        void UpdateState(bool instant) { if (isActiveAndEnabled) DoStateTransition(currentSelectionState, instant); }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // This selects even when the navigation mode is None; Unity skips selection then.
            if (IsInteractable()) Select();
            pressed = true;
            UpdateState(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            pressed = false;
            UpdateState(false);
        }

        public virtual void OnSelect(BaseEventData eventData) { selected = true; UpdateState(false); }
        public virtual void OnDeselect(BaseEventData eventData) { selected = false; UpdateState(false); }
    }
}
