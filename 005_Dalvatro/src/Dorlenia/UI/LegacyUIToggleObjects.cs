using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorlenia.UI
{
    //LEGACY RENDERING, works when image effects are disabled
    public class LegacyUIToggleObjects : MonoBehaviour
    {
        [Tooltip( "If true allow only one target to be active at a time, if false multiple activations are possible" )]
        public bool mutualExclusive;

        public List<GameObject> targetObjects = new List<GameObject>();

        [Space]
        [Tooltip( "Screen Position, in % of screen size" )]
        public Vector2 screenPos = new Vector2(1,1);

#if ENABLE_LEGACY_INPUT_MANAGER
        void OnGUI()
        {
            LegacyUISettings.BeginPositioning( screenPos );

            GUILayout.BeginHorizontal();

            GameObject activatedTarget = null;
            foreach (var t in targetObjects)
            {
                if (GUILayout.Button( t.name, LegacyUISettings.GetButtonStyle( t.activeSelf ) ))
                {
                    activatedTarget = t;
                }
            }

            if (activatedTarget != null)
            {
                if( mutualExclusive )
                {
                    foreach (var t in targetObjects)
                    {
                        t.SetActive( t == activatedTarget );
                    }
                }
                else
                {
                    activatedTarget.SetActive( ! activatedTarget.activeSelf );
                }
            }

            GUILayout.EndHorizontal();
            LegacyUISettings.EndPositioning();
        }
#endif
    }
}
