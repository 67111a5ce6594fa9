using System.Collections.Generic;
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.UI {
    /// <summary>
    /// Immediate-mode GUI row with one button per material; pressing one applies it to targetObj
    /// and its children.
    /// </summary>
    public class LegacyUiSetMaterial : MonoBehaviour {
        public GameObject targetObj;

        public List<Material> materials = new List<Material>();

        [Space]
        [Tooltip("Screen Position, in % of screen size")]
        public Vector2 screenPos = new Vector2(1,1);

        Material curMaterial;
#if ENABLE_LEGACY_INPUT_MANAGER
        void OnGUI() {
            LegacyUISettings.BeginPositioning(screenPos);
            GUILayout.BeginHorizontal();
            foreach(Material m in materials) {
                // The active material's button is styled as selected.
                if(GUILayout.Button(m.name, LegacyUISettings.GetButtonStyle(m == curMaterial))) {
                    targetObj.RecursiveSetMaterial(m, true);
                    curMaterial = m;
                }
            }
            GUILayout.EndHorizontal();
            LegacyUISettings.EndPositioning();
        }
#endif
    }
}
