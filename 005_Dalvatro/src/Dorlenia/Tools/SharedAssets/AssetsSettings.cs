/*
 * Holds a list of asset entries, each pairing a type string with a path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorlenia.Tools.SharedAssets
{
    public class AssetsSettings : GenericSettings<AssetsSettings>
    {
        [System.Serializable]
        public class AssetConfig
        {
            public string type;
            public string path;
        }

        public List<AssetConfig> AssetConfigs = new List<AssetConfig>();

        public AssetConfig FindAssetByType(string type)
        {
            // Returns the first entry whose type matches exactly, or null if none does.
            return AssetConfigs.Find(delegate (AssetConfig x)
            {
                return x.type == type;
            });
        }
    }
}
