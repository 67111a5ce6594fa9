/*
 * Describes rules for building prefabs from FBX assets. Each PrefabProperties entry selects source
 * files by folder and wildcard masks and sets destination, overwrite, renaming, material, layer
 * and per-child options, with GameObjectProperties describing the child rules. PrefabSettings
 * holds the ordered list of entries and returns the first one that matches a given asset path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Dorlenia
{
    [Serializable]
    public class PrefabProperties
    {
        [Header("Prefab rename settings")]
        public bool enableRaname = false;

        [Header("Material settings")]
        public Material defaultMaterial;

        public bool setLayerOnChildrens = false;

        /// <summary>
        /// Strips removePrefix and removeSuffix once each, ignoring case, then wraps the rest with
        /// addPrefix and addSuffix and optionally lowercases; e.g. sm_Rock_lod0 with removePrefix
        /// SM_, removeSuffix _LOD0 and addPrefix p_ becomes Rock, then p_Rock, then p_rock.
        /// enableRaname is not checked here.
        /// </summary>
        public string AdjustName(string name)
        {
            if (!string.IsNullOrEmpty(removePrefix) && name.StartsWith(removePrefix, System.StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(removePrefix.Length);
            }
            if (!string.IsNullOrEmpty(removeSuffix) && name.EndsWith(removeSuffix, System.StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(0, name.Length - removeSuffix.Length);
            }
            string newName = addPrefix + name + addSuffix;

            if (forceLowCase)
                newName = newName.ToLower();

            return newName;
        }

        [Header("Prefab selection filters")]
        [Tooltip("Filter folder path, relative to Assets.\nIf empty apply to all folders.")]
        public string filterPath = "";

        [Tooltip("File selection filter (supported wildcard '*' and '?')\nUse ';' to separate multiple filters")]
        public string fileFilter = "*";

        [Tooltip("If set recurse sub folders, if not search only in filterPath")]
        public bool recurseFolders = true;

        [Tooltip("Destination path (if empty save the prefab in the same path of its fbx)")]
        public string destinationPath = "";

        [Tooltip("If checked the prefab is overwritten each time the Fbx changes.\nIf uncecked the prefab is not updated if already exist.")]
        public bool overwritePrefab = true;

        [ConditionalHide("enableRaname", true)]
        public bool forceLowCase = true;
        [Space]
        [ConditionalHide("enableRaname", true)]
        public string addPrefix = "";
        [ConditionalHide("enableRaname", true)]
        public string removePrefix = "";
        [Space]
        [ConditionalHide("enableRaname", true)]
        public string addSuffix = "";
        [ConditionalHide("enableRaname", true)]
        public string removeSuffix = "";

        [Header("Layer settings")]


        public string layerName = "";

        [Header("Component settings")]
        [Tooltip("Components to be added into the prefab")]
        public List<GameObjectProperties> components = new List<GameObjectProperties>();

    }

    /// <summary>
    /// Per-child rule: either remove the matched child or set its material and shadow flags.
    /// </summary>
    [Serializable]
    public class GameObjectProperties
    {
        [Tooltip("Name pattern, ignore case, supported wildcard '*' and '?'\nmultiple masks can be used, separated by ';'")]
        public string namePattern;

        [Tooltip("Filter level for childs")]
        public ChildLevel levelFilter;

        [Space]
        [Tooltip("Remove (destroy) the gameobject (and all attached components) from the prefab")]
        public bool removeFromPrefab = false;

        [ConditionalHide("removeFromPrefab", true, true)]
        [Tooltip("Material to apply, if null the FBX material is not modified")]
        public Material material;

        [ConditionalHide("removeFromPrefab", true, true)]
        public bool receiveShadow = true;

        [ConditionalHide("removeFromPrefab", true, true)]
        public bool castShadow = true;


    }


    public class PrefabSettings : GenericSettings<PrefabSettings>
    {
        public const int menuPosition = 400;

        /// <summary>
        /// Entries are tried in array order, so an earlier entry wins when several match; returns
        /// null when none match or the array is empty.
        /// </summary>
        public PrefabProperties GetMatchingProperty(string pathName)
        {
            string fileName = Path.GetFileName(pathName);

            string fileFolder = Path.GetDirectoryName(pathName);

            foreach (var p in prefabSettings)
            {
                // Path.Combine with an empty filterPath yields just Assets, so that entry covers
                // the whole Assets folder.
                string fullFilterPath = Path.Combine("Assets", p.filterPath);

                if (IOUtility.PathIsUnderFolder(fileFolder, fullFilterPath, true) && IOUtility.FileFitMasks(fileName, p.fileFilter))
                {
                    return p;
                }
            }

            return null;
        }

        [Tooltip("Prefabs properties")]
        public PrefabProperties[] prefabSettings = new PrefabProperties[] { };
    }
}
