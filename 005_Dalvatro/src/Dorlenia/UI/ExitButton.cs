/*
 * Quits the application from a UI button, optionally after a yes/no confirmation in the main
 * popup. When autoDisableInWindowedMode is set, it follows the FullScreenDetector singleton's
 * mode-change event and stays active only while the screen is fullscreen.
 */
using UnityEngine;

namespace Dorlenia.UI {
    [AddComponentMenu("Dorlenia/UI/Buttons/ExitButton")]
    public class ExitButton : MonoBehaviour {

        public bool enableOnIOS = false;
        [Tooltip("if True ask for confirmation before to quit the app\nthe Popup shows the text with key CONFIRM_EXIT_APP")]
        public bool enableConfirmation = true;
        public bool autoDisableInWindowedMode = false;
    

        /// <summary>
        /// The exit()
        /// called when the attached UI Button is clicked
        /// so no lowerCamelCase here, sorry
        /// </summary>
        public void exit() {
            if(enableConfirmation) {
                // ExitYes is hooked to the yes answer before the popup opens.
                PopupManager.GetPopup("MainPopup").yesAction += ExitYes;
                PopupManager.GetPopup("MainPopup").Open("CONFIRM_EXIT_APP", PopupManager.PopupType.choice);
            } else {
                ExitYes();
            }
        }

        void ExitYes() {
            ApplicationExtension.QuitApp();
        }

        void Start() {
            if(autoDisableInWindowedMode) {
                LazyCreateSingleton<FullScreenDetector>.instance.screenModeChangedEvent += UpdateOnScreenMode;
                // Called once right away so the initial active state matches the current screen
                // mode.
                UpdateOnScreenMode();
            }
        }
        void OnDestroy() {
            if(autoDisableInWindowedMode) {
                // Unsubscribes so the singleton's event doesn't keep calling into a destroyed
                // object.
                LazyCreateSingleton<FullScreenDetector>.instance.screenModeChangedEvent -= UpdateOnScreenMode;
            }
        }
        void UpdateOnScreenMode() {
            // Deactivating the object doesn't destroy it, so the subscription stays and the button
            // comes back when fullscreen returns.
            gameObject.SetActive(LazyCreateSingleton<FullScreenDetector>.instance.isFullscreen);
        }
    
    }

}
