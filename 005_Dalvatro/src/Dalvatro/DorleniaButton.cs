/*
 * Concrete Dorlenia button that forwards a Unity UI Button's clicks to the inherited OnClick event
 * and maps interactability onto that Button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dalvatro
{
    public class DorleniaButton : AbstractDorleniaButton
    {
        [SerializeField]
        private Button button;

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
                OnClick.Invoke();
            });
        }

        /// <summary>
        /// Removes every runtime listener on the Button, not only the forwarder added in Awake.
        /// </summary>
        private void OnDestroy()
        {
            button.onClick.RemoveAllListeners();
        }
        public override void SetInteractable(bool interactable = true)
        {
            button.interactable = interactable;
        }

        public override bool IsInteractable()
        {
            return button.interactable;
        }
    }
}
