/*
 * Marks a UI subtree with the skin name and flags that SkinManager reads when colouring components
 * under it. Setting isHighlighted propagates the flag and repaints at once.
 */
using UnityEngine;

namespace Dorlenia.UI
{
    [AddComponentMenu("Dorlenia/UI/Skin/Skin Tag")]
    [DisallowMultipleComponent]
    public class SkinTag : MonoBehaviour
    {
        public bool ignoreSkin = false;

        [ConditionalHide("ignoreSkin", true)]
        public bool forceButtonSkin = false;

        [ConditionalHide("ignoreSkin", true)]
        [Tooltip("SPECIAL USAGE: force child images of interactable elements to override the interactable parent skin")]
        public bool forceOverride = false;

        [SkinName]
        [ConditionalHide("ignoreSkin", true)]
        public string skinName = "Default";    // Name of the skin to apply.

        bool _isHighlighted = false;
        public bool isHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                // Writes the backing field of this tag and every active child tag directly, so
                // their setters and repaints are not triggered. One ApplySkin on this object then
                // repaints the whole subtree.
                foreach(var skinTag in GetComponentsInChildren<SkinTag>())
                    skinTag._isHighlighted = value;
                SkinManager.ApplySkin(gameObject);
            }
        }
    }
}
