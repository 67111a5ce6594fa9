/*
 * Applies the skin once to its own GameObject and children on Start, then removes only this
 * component, leaving the object in place.
 */
using UnityEngine;

namespace Dorlenia.UI
{
    /// <summary>
    /// Skin refresh trigger - automatic destroyed
    /// </summary>
    [AddComponentMenu("Dorlenia/UI/Skin/Skin Refresher")]
    [DisallowMultipleComponent]
    public class SkinRefresher : MonoBehaviour
    {
        void Start()
        {
            SkinManager.ApplySkin(this.gameObject);
            Destroy(this);
        }
    }
}
