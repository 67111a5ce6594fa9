/*
 * Polls Screen every frame, raising events when the display flips between fullscreen and windowed
 * and when the resolution changes. A minimum window size can be set; a smaller windowed resolution
 * is pushed back up with Screen.SetResolution before any size event fires. Start raises the mode
 * events once for the initial state.
 */
using UnityEngine;

namespace Dorlenia
{
    public class FullScreenDetector : LazyCreateSingleton<FullScreenDetector>
    {
        public VoidEvent switchToFullScreenEvent;
        public VoidEvent switchToWindowedEvent;
        public VoidEvent screenModeChangedEvent;
        public VoidEvent screenSizeChangedEvent;

        public bool isFullscreen { get; private set; }

        /// <summary>
        /// Both zero, the default, turns minimum-size enforcement off.
        /// </summary>
        int minScreenWidth = 0;
        int minScreenHeight = 0;

        /// <summary>
        /// Starts at 0, so the first Update sees a size change and fires screenSizeChangedEvent
        /// unless a resize is requested.
        /// </summary>
        public int previousScreenWidth { get; private set; }
        public int previousScreenHeight { get; private set; }

        void Start()
        {
            UpdateScreenMode();
        }

        private void Update()
        {
            if (Screen.fullScreen != isFullscreen)
            {
                UpdateScreenMode();
            }
            if(previousScreenWidth != Screen.width || previousScreenHeight != Screen.height)
            {
                // After a resize request the stored size is not updated, so a later frame sees the
                // difference again and fires the event once the enforced size is in effect.
                if(AdjustScreenSize()) return;

                if (screenSizeChangedEvent != null)
                {
                    screenSizeChangedEvent.Invoke();
                }

                previousScreenWidth = Screen.width;
                previousScreenHeight = Screen.height;

            }
        }

        void UpdateScreenMode()
        {


            isFullscreen = Screen.fullScreen;
            if (isFullscreen)
            {
                if (switchToFullScreenEvent != null) switchToFullScreenEvent.Invoke();
            }
            else
            {
                if (switchToWindowedEvent != null) switchToWindowedEvent.Invoke();
            }
            if (screenModeChangedEvent != null) screenModeChangedEvent.Invoke();
        }

        public void SetMinimumScreenSize(int x, int y)
        {
            minScreenWidth = x;
            minScreenHeight = y;
        }



        public void SetMinimumScreenSize(Vector2Int min)
        {
            minScreenWidth = min.x;
            minScreenHeight = min.y;
        }



        bool AdjustScreenSize()
        {
            if (Screen.fullScreen) return false;
            if (minScreenWidth == 0 && minScreenHeight == 0) return false;

            // Each axis is raised only as far as needed: with an 800x600 minimum and a 640x700
            // window, the request is 800x700, windowed.
            if (Screen.width<minScreenWidth || Screen.height<minScreenHeight)
            {
                int x = Mathf.Max(Screen.width, minScreenWidth);
                int y = Mathf.Max(Screen.height, minScreenHeight);
                Screen.SetResolution(x,y,false);
                return true;
            }

            return false;
        }
    }

}
