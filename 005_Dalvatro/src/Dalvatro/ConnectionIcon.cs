/*
 * Swaps a UI image between two sprites to show whether the user is in offline mode. It refreshes
 * once when enabled and again on each connection-change event while it stays enabled.
 */
using FrameS;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
    public class ConnectionIcon : MonoBehaviour
    {
        [SerializeField]
        private Image connectionImage;

        [Header("Icons")]
        [SerializeField]
        private Sprite connectionOn;
        [SerializeField]
        private Sprite connectionOff;

        
        private void OnEnable()
        {
            UpdateButtonsForOfflineMode();
            ConnectionManager.onConnectionChange += UpdateButtonsForOfflineMode;
        }

        private void OnDisable()
        {
            // Removing the handler here pairs with the subscription in OnEnable, so a disabled
            // icon is not updated through the static event.
            ConnectionManager.onConnectionChange -= UpdateButtonsForOfflineMode;
        }

        private void UpdateButtonsForOfflineMode()
        {
            var image = UserManager.instance.offlineMode ? connectionOff : connectionOn;
            connectionImage.sprite = image;            
        }

    }
}
