/*
 * A Button that tints several graphics together. On each selection-state change it reads the array
 * from the required MultiImageTargetGraphics component and cross-fades every graphic to the color
 * block's color for that state. The base single-target transition is not called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
    [RequireComponent(typeof(MultiImageTargetGraphics))]
    public class MultiImageButton : Button
    {
        private Graphic[] graphics;
        private MultiImageTargetGraphics targetGraphics;

        protected override void Start()
        {
            base.Start();
        }

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            // With no component, or a null or empty array, the transition is skipped entirely.
            if (!GetGraphics())
            {
                return;
            }

            // Any state not matched here falls back to white.
            Color targetColor =
                state == SelectionState.Disabled ? colors.disabledColor :
                state == SelectionState.Highlighted ? colors.highlightedColor :
                state == SelectionState.Normal ? colors.normalColor :
                state == SelectionState.Pressed ? colors.pressedColor :
                state == SelectionState.Selected ? colors.selectedColor :
                Color.white;

            foreach (var graphic in graphics)
            {
                // Instant transitions use a zero fade. Both the ignoreTimeScale and the useAlpha
                // flags are true.
                graphic.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
            }
        }

        private bool GetGraphics()
        {
            if (!targetGraphics)
            {
                targetGraphics = GetComponent<MultiImageTargetGraphics>();
            }

            // The component lookup is cached, but the array is read again on every transition.
            graphics = targetGraphics?.GetTargetGraphics;

            return graphics != null && graphics.Length != 0;
        }
    }
}
