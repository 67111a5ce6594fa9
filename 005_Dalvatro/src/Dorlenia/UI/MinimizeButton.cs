/*
 * Minimizes the application's window through Windows user32 calls. Like ExitButton, it can follow
 * the FullScreenDetector singleton and stay active only while the screen is fullscreen.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Dorlenia.UI {
    [AddComponentMenu("Dorlenia/UI/Buttons/MinimizeButton")]
    public class MinimizeButton : MonoBehaviour {
        public bool autoDisableInWindowedMode = false;

        /// <summary>
        /// These imports resolve only where user32.dll exists, so MinimizeWindow works only on
        /// Windows.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hwnd, int nCmdShow);

        [DllImport("user32.dll")]
        private static extern System.IntPtr GetActiveWindow();

        void Start() {
            if(autoDisableInWindowedMode) {
                LazyCreateSingleton<FullScreenDetector>.instance.screenModeChangedEvent += UpdateOnScreenMode;
                UpdateOnScreenMode();
            }
        }
        void OnDestroy() {
            if(autoDisableInWindowedMode) {
                LazyCreateSingleton<FullScreenDetector>.instance.screenModeChangedEvent -= UpdateOnScreenMode;
            }
        }
        void UpdateOnScreenMode() {
            gameObject.SetActive(LazyCreateSingleton<FullScreenDetector>.instance.isFullscreen);
        }

        public void MinimizeWindow(){
            // Command 2 is the Win32 SW_SHOWMINIMIZED value; GetActiveWindow returns the active
            // window attached to the calling thread.
            ShowWindow(GetActiveWindow(), 2);
        }
    }
}
