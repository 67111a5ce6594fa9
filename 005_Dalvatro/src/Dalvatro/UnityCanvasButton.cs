/*
 * Adapts a plain Unity UI Button, assigned through the public field, to the AbstractButton
 * contract.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Dalvatro
{
    public class UnityCanvasButton : AbstractButton
    {
        public Button button;

        /// <summary>
        /// Listeners go straight onto the Button's onClick, with no separate event in between.
        /// </summary>
        public override void AddOnClickListener(UnityAction action)
        {
            button.onClick.AddListener(action);
        }

        public override void RemoveOnClickListener(UnityAction action)
        {
            button.onClick.RemoveListener(action);
        }

        /// <summary>
        /// With no button assigned, SetInteractable does nothing and IsInteractable reports false.
        /// </summary>
        public override void SetInteractable(bool interactable = true)
        {
            if (button != null)
            {
                button.interactable = interactable;
            }
        }

        public override bool IsInteractable()
        {
            return button != null && button.interactable;
        }
    }
}
