using System;
using UnityEngine;

namespace Dorlenia.UI
{
    //LEGACY UI RENDERING, works when image effects are disabled
    public class LegacyUISettings : MonoBehaviour
    {
        static LegacyUISettings settings;

        [Tooltip( "Font Size, in % of screen height" )]
        public float fontSize = 3f;
 
        [Space]
        public Color labelTextColor = Color.white;

        [Header( "Buttons" )]
        public Color normalButtonTextColor = Color.white;
        public Color selectedButtonTextColor = Color.yellow;

        GUIStyle _labelStyle = null;
        GUIStyle _textAreaStyle = null;
        GUIStyle _buttonStyle = null;
        GUIStyle _selectedButtonStyle = null;

        public static GUIStyle labelStyle
        {
            get
            {
                InitSettings();
                return settings._labelStyle;
            }
        }

        public static GUIStyle textAreaStyle
        {
            get
            {
                InitSettings();
                return settings._textAreaStyle;
            }
        }

        public static GUIStyle buttonStyle
        {
            get
            {
                InitSettings();
                return settings._buttonStyle;
            }
        }

        public static GUIStyle selectedButtonStyle
        {
            get
            {
                InitSettings();
                return settings._selectedButtonStyle;
            }
        }

        public static GUIStyle GetButtonStyle(bool selected = false)
        {
            return selected ? selectedButtonStyle : buttonStyle;
        }

        public static Vector2 PercentToScreen(Vector2 pos)
        {
            return new Vector2(Screen.width * pos.x / 100, Screen.height * pos.y / 100);
        }

        public static Rect PercentToScreen(Rect rect)
        {
            return new Rect(PercentToScreen(rect.position), PercentToScreen(rect.size));
        }

#if ENABLE_LEGACY_INPUT_MANAGER
        public static void BeginPositioning( Vector2 percentPos )
        {
            Vector2 pos = LegacyUISettings.PercentToScreen( percentPos );

            GUILayout.BeginHorizontal();
            GUILayout.Space( pos.x );
            GUILayout.BeginVertical();
            GUILayout.Space( pos.y );
        }

        public static void EndPositioning()
        {
            GUILayout.EndVertical();
            GUILayout.EndHorizontal();
        }
#endif

        void OnDestroy()
        {
            ClearSettings();
        }

        static void InitSettings()
        {
            if (settings == null)
            {
                settings = FindObjectOfType<LegacyUISettings>();

                if(settings == null ) 
                 throw new Exception( "LegacyUISettings missing" );

                settings.InitStyles();
            }
        }

        void ClearSettings()
        {
            LegacyUISettings.settings = null;
            ClearStyles();
        }

        void InitStyles()
        {
            int size = (int)(fontSize * Screen.height / 100);

            _labelStyle = new GUIStyle( GUI.skin.label );
            _labelStyle.normal.textColor = labelTextColor;
            _labelStyle.fontSize = size;

            _textAreaStyle = new GUIStyle( GUI.skin.textArea );
            _textAreaStyle.normal.textColor = labelTextColor;
            _textAreaStyle.fontSize = size;

            _buttonStyle = new GUIStyle( GUI.skin.button );
            _buttonStyle.normal.textColor = normalButtonTextColor;
            _buttonStyle.hover.textColor = normalButtonTextColor;
            _buttonStyle.fontSize = size;

            _selectedButtonStyle = new GUIStyle( GUI.skin.button );
            _selectedButtonStyle.normal.textColor = selectedButtonTextColor;
            _selectedButtonStyle.hover.textColor = selectedButtonTextColor;
            _selectedButtonStyle.fontSize = size;

        }

        void ClearStyles()
        {
            _labelStyle = null;
            _textAreaStyle = null;
            _buttonStyle = null;
            _selectedButtonStyle = null;
        }
    }
}
