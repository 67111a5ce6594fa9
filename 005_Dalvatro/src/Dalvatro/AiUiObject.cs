/*
 * Shows or hides a single AI button. The button appears only when the app is online, the menu is
 * not in editor mode, and the selected model has an assistant id. The check runs once in Start and
 * again on every connection change; the handler is subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;
using Dorlenia;
using FrameS;

namespace Dalvatro
{
    /// <summary>
    /// This class serves to show and hide ai object upon procedure selection for example
    /// </summary>
    public class AiUiObject : MonoBehaviour
    {
        [SerializeField] private AbstractDorleniaButton aiDorleniaButton;

        private void Start()
        {
            UpdateButtonsForOfflineMode();
            ConnectionManager.onConnectionChange += UpdateButtonsForOfflineMode;
        }

        private void OnDestroy()
        {
            ConnectionManager.onConnectionChange -= UpdateButtonsForOfflineMode;
        }

        public void ShowAiIfAvailable(bool show)
        {
            // The caller's request is ANDed with availability, so passing true still hides the
            // button in editor mode or when assistantId is null or empty.
            bool finalShow = show && CheckAIAvailability();
            if (aiDorleniaButton != null)
            {
                aiDorleniaButton.gameObject.SetActive(finalShow);
            }
        }

        public void SetInteractable(bool enable)
        {
            if (aiDorleniaButton != null)
            {
                aiDorleniaButton.SetInteractable(enable);
            }
        }

        private bool CheckAIAvailability()
        {
            if (StatusHolder.instance.menuMode == MenuMode.Editor)
            {
                return false;
            }

            // The null-conditional means that having no selected model counts as unavailable and
            // does not throw.
            return StatusHolder.instance.selectedModel?.assistantSettings != null &&
                   !string.IsNullOrEmpty(StatusHolder.instance.selectedModel.assistantSettings.assistantId);
        }

        private void UpdateButtonsForOfflineMode()
        {

            ShowAiIfAvailable(!UserManager.instance.offlineMode);
        }
    }
}
