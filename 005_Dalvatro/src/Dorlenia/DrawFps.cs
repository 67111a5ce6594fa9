/*
 * Measures frames per second in Update and shows the value through an assigned UI Text, an
 * immediate-mode OnGUI label, or both. Update averages over windows of just over one second, so
 * the reading changes about once per second. OnGUI only reads the last computed value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia
{
    [AddComponentMenu("Dorlenia/Core/UI/DrawFps")]
    public class DrawFps : SingleAccessPoint<DrawFps>
    {
        [Header("Legacy UI")] 
        public bool enableLegacyUI = true;
        [ConditionalHide(nameof(enableLegacyUI), true)]
        public float fontSize = 3f;
        [ConditionalHide(nameof(enableLegacyUI), true)]
        public Color textColor = Color.black;
        [ConditionalHide(nameof(enableLegacyUI), true)]
        public Vector2 screenPos = new Vector2(1f,1f);
        [ConditionalHide(nameof(enableLegacyUI), true)]
        public bool visibleInRelease = false;
    
        [Header("Canvas UI")] 
        public Text text;
    
        [Header("Settings")] 
        public string textLabel = "FPS: ";
        public bool visible = true;
    
        /// <summary>
        /// Cleared after waitCount completed measurement windows, about two seconds with the
        /// default of 2.
        /// </summary>
        [HideInInspector] public bool waiting = true;
        [HideInInspector] public int waitCount = 2;
        /// <summary>
        /// Starts at 2 whatever waitCount is set to; it is reloaded from waitCount only after the
        /// first countdown ends.
        /// </summary>
        private int curWaitCount = 2;

        private float _fps; 
        public float fps => _fps; // get fps value

        private int frameCounter;
        private float timeElapsed; 
    
        private GUIStyle textStyle;
        private Rect labelRect;
    
        void Update()
        {  
            frameCounter++;
            timeElapsed += Time.deltaTime;
            if (timeElapsed > 1.0f)
            {
                if (waiting)
                {
                    curWaitCount--;
                    if (curWaitCount <= 0)
                    {
                        curWaitCount = waitCount;
                        waiting = false;
                    }
                }
                // Divides by the real elapsed time rather than 1 because the window overshoots one
                // second: 75 frames over 1.25 s gives 60.
                _fps = frameCounter / timeElapsed; 
                frameCounter = 0;
                timeElapsed = 0.0f;
            
                if (text != null)
                {
                    text.text = textLabel + _fps.ToString("F2");
                }
            
            }
        }

        void OnGUI()
        {
            if (!enableLegacyUI)
                return;
        
            // return if not visible
            if (!visible) return;
            if (!Debug.isDebugBuild && !visibleInRelease) return;
            // Style and rectangle are built once on the first OnGUI call, so later changes to
            // screen size, fontSize, textColor or screenPos are not picked up.
            if (textStyle == null)
            {
                textStyle = new GUIStyle(GUI.skin.label);
                textStyle.normal.textColor = textColor;
                // fontSize is a percentage of screen height: 3 on a 1080-pixel screen gives 32.4,
                // truncated to 32.
                textStyle.fontSize = (int) (Screen.height * fontSize / 100f);
                // screenPos is also in percent: (1,1) on 1920x1080 puts the label at (19.2, 10.8).
                labelRect = new Rect(screenPos.x * Screen.width / 100f, screenPos.y * Screen.height / 100f, Screen.width, Screen.height);
            }   
            GUI.Label(labelRect, textLabel + _fps.ToString("F2"), textStyle);
        }
    }
}
