using UnityEngine;

namespace Dorlenia.UI
{
    //sample script that creates simple UI options over the final composed image
    public class LegacyUIRenderMode : MonoBehaviour
    {
        [Tooltip( "Screen Position, in % of screen size" )]
        public Vector2 screenPos = new Vector2(1, 1);

        void ToggleRenderPath()
        {
            if (Camera.main.renderingPath == RenderingPath.Forward)
                Camera.main.renderingPath = RenderingPath.DeferredShading;
            else
                Camera.main.renderingPath = RenderingPath.Forward;
        }

#if ENABLE_LEGACY_INPUT_MANAGER
        void OnGUI()
        {
            LegacyUISettings.BeginPositioning( screenPos );

            GUILayout.BeginHorizontal();
            if (GUILayout.Button( "Render path", LegacyUISettings.buttonStyle ))
            {
                ToggleRenderPath();
            }

            string label = "";
            if (Camera.main.renderingPath == RenderingPath.Forward)
            {
                label += "Forward ";
            }
            else
            {
                label += "Deferred ";
            }

            GUILayout.Label( label, LegacyUISettings.labelStyle );

            GUILayout.EndHorizontal();
            LegacyUISettings.EndPositioning();
        }
#endif
    }
}
