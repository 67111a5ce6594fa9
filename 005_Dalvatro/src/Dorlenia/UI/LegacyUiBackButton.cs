using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorlenia.UI
{
    //LEGACY RENDERING, works when image effects are disabled
    public class LegacyUiBackButton : MonoBehaviour
    {
        [Tooltip( "Screen Position, in % of screen size" )]
        public Vector2 pos = new Vector2(0, 0);

        [Space]
        [Scene]
        public string targetScene = "";

#if ENABLE_LEGACY_INPUT_MANAGER
        void OnGUI()
        {
            LegacyUISettings.BeginPositioning( pos );

            if (GUILayout.Button( "Back", LegacyUISettings.buttonStyle ))
            {
                SceneManager.LoadScene( targetScene );
            }
            LegacyUISettings.EndPositioning();
        }
#endif
    }
}
