/*
 * Shows an on-screen log panel with immediate-mode GUI. Log sends text to Debug.Log and appends it
 * to a static string, and OnGUI shows that string in a scroll view next to Show/Hide and Clear
 * buttons. The layout rectangles are computed once, on the first OnGUI, from the screen size and
 * the LegacyUISettings font size. UpdateScrollPos keeps the view scrolled to the bottom and grows
 * the content area as the text lengthens. The static Log and ClearLog go through the singleton
 * instance.
 */
using UnityEngine;

namespace Dorlenia.UI
{
    public class LegacyUiLog : SingleAccessPoint<LegacyUiLog>
    {
        [Tooltip( "Clear the Log on scene change" )]
        public bool clearOnSceneChange = false;

        [Tooltip( "Log view Width, in % of screen width" )]
        public float logWidth = 50f;
        public bool showLog = true;

        /// <summary>
        /// The text is static, so it outlives a single instance. It is emptied only by ClearLog,
        /// which OnDestroy calls when clearOnSceneChange is set.
        /// </summary>
        static string innerText = "";
        Vector2 scrollPos = Vector2.zero;

        bool initDone = false;
        Rect buttonRect, clearRect, viewRect, contentRect;

        void OnDestroy()
        {
            if(clearOnSceneChange)
                ClearLog();
        }

        void OnGUI()
        {
            if (!initDone)
            {
                float tSize = LegacyUISettings.textAreaStyle.fontSize + 10;
                buttonRect = new Rect( Screen.width * 5.0f / 6.0f, 0, Screen.width / 6.0f, tSize );
                clearRect = new Rect( Screen.width * 3.0f / 6.0f, 0, Screen.width / 6.0f, tSize );
                float width = Screen.width * logWidth / 100;
                // Example: on a 1920-wide screen with logWidth 50, the panel is 960 wide, starts
                // at x 960 and sits below the row of buttons.
                viewRect = new Rect( Screen.width - width, tSize, width, Screen.height - tSize );
                // The content is 20 narrower than the view, leaving room for the vertical
                // scrollbar that BeginScrollView forces on.
                contentRect = new Rect( 0, 0, width - 20, Screen.height - tSize );
                initDone = true;

                UpdateScrollPos();
            }

            if (GUI.Button( buttonRect, showLog ? "Hide Log" : "Show Log", LegacyUISettings.buttonStyle ))
            {
                showLog = !showLog;
            }
            if (showLog)
            {
                if (GUI.Button( clearRect, "Clear Log", LegacyUISettings.buttonStyle ))
                {
                    ClearLog();
                    scrollPos = Vector2.zero;
                }

                scrollPos = GUI.BeginScrollView( viewRect, scrollPos, contentRect, false, true );
                GUI.Label( contentRect, innerText, LegacyUISettings.textAreaStyle );
                GUI.EndScrollView();
            }
        }

        void UpdateScrollPos()
        {
            // Before the first OnGUI the rectangles are still unset, so appending only grows the
            // string. Scrolling catches up when OnGUI initializes the layout.
            if (initDone)
            {
                float textAreaHeight = LegacyUISettings.textAreaStyle.CalcHeight( new GUIContent( innerText ), contentRect.width );
                float deltaPos = textAreaHeight - viewRect.height;
                if (deltaPos >= 0)
                {
                    // Scrolls so the bottom of the text lines up with the bottom of the view.
                    scrollPos.y = deltaPos;
                }

                // The content height grows only once the text is taller than the screen.
                // DoClearLog sets it back to the screen height.
                if (textAreaHeight > Screen.height)
                {
                    contentRect.height = textAreaHeight;
                }
            }
        }

        private void DoLog( string text )
        {
            Debug.Log( text );
            innerText = innerText + "\n" + text;
            UpdateScrollPos();
        }

        private void DoClearLog()
        {
            innerText = "";
            scrollPos = Vector2.zero;
            contentRect.height = Screen.height;
        }

        public static void Log( string text )
        {
            instance.DoLog( text );
        }

        public static void ClearLog()
        {
            instance.DoClearLog();
        }
    }
}
