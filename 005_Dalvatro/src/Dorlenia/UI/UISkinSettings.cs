/*
 * Holds the named colour sets used for skinning, the folder where skin files live and the current
 * skin name. Lookups fall back to the first set, so SkinManager always gets a SkinProperties
 * object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Dorlenia.UI
{
    [Serializable]
    public class SkinProperties
    {
        /// <summary>
        /// Its default, Default, matches the default skinName of SkinTag.
        /// </summary>
        [Tooltip("Skin name, univocal key to identify the skin")]
        public string skinName = "Default";

        [Space]
        public Color normalImageColor = Color.white;
        public Color hilightImageColor = Color.white;
        
        [Header("Texts")]
        public Color textColor = Color.black;
        public Color textHighlightColor = Color.gray;

        [Header("Buttons")]
        public Color normalButtonColor = Color.gray;
        public Color mouseOverButtonColor = Color.gray;
        public Color pressedButtonColor = Color.white;
        public Color disabledButtonColor = Color.black;
        
        public FontStyle fontStyle;
    }

    public class UISkinSettings : GenericSettings<UISkinSettings>
    {
        [Header("PATH")]
        public string relativePath = "Skins";   // relative path of the folder containing this skin resource
        public IOUtility.FolderPosition folderPosition = IOUtility.FolderPosition.RelativeToAssets;

        [Header("SKIN definition")]
        public string skinName = "DEFAULT_SKIN";    // Name of the skin to apply.
        [Tooltip("Skin attribute sets, first one is used as default for unrecognized skin names")]
        public List<SkinProperties> skinAttributeSet = new List<SkinProperties>() { new SkinProperties() };

        public SkinProperties GetSkin(string skinName)
        {
            // Linear search on the exact name. With duplicate names the first wins, and a missing
            // name logs a warning and falls back.
            for (int i = 0; i < skinAttributeSet.Count; ++i)
            {
                if (skinAttributeSet[i].skinName == skinName)
                {
                    return skinAttributeSet[i];
                }
            }
            Debug.LogWarning("skin not found " + skinName);
            return GetDefaultSkin();
        }

        public SkinProperties GetDefaultSkin()
        {
            if (skinAttributeSet.Count > 0)
                return skinAttributeSet[0];
            // With an empty list a new default set is built on every call and not added to the
            // list, so edits to it are not kept.
            return new SkinProperties();
        }

    }
}
