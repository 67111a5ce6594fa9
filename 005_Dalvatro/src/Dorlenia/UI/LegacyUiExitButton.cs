using UnityEngine;

namespace Dorlenia.UI
{
    //LEGACY RENDERING, works when image effects are disabled
    public class LegacyUiExitButton : MonoBehaviour
    {
        [Tooltip( "Screen Position, in % of screen size" )]
        public Vector2 pos = new Vector2(0, 0);

#if ENABLE_LEGACY_INPUT_MANAGER
        void OnGUI()
        {
            LegacyUISettings.BeginPositioning( pos );

            if (GUILayout.Button( "Exit", LegacyUISettings.buttonStyle ))
            {
                ApplicationExtension.QuitApp();
            }
            LegacyUISettings.EndPositioning();
        }
#endif
    }
}
