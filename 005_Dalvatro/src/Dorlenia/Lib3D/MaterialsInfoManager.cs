/*
 * Holds material metadata for material packs. The MaterialsInfoManager settings object reads tag
 * and category lists from text files under databasePath and keeps an in-memory list of
 * MaterialInfo entries looked up by case-insensitive name. MaterialPackInfo keeps a pack's name,
 * description and material names. MaterialPackBuildInfo adds category and tag filters and can
 * rebuild its material list from the manager by those filters. The tag and category lists stay
 * null until Init runs, while the material list is created on first use.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;

namespace Dorlenia.Lib3D
{
    public class MaterialPackInfo
    {
        public string package_name = "";
        public string description = "";

        [DisableInInspector]
        public List<string> list = new List<string>();

        public string bundleFileName
        {
            get
            {
                Debug.LogWarning("MaterialPackInfo.bundleFileName called without Vetion.Bundle module in the project");
                // Logs a warning on every read and returns the package name with ".bin" appended,
                // so "wood" gives "wood.bin".
                return package_name + ".bin";
            }
        }

        public MaterialPackInfo()
        {

        }
        public MaterialPackInfo(string name)
        {
            this.package_name = name;
        }

        public MaterialPackInfo Copy()
        {
            MaterialPackInfo data = new MaterialPackInfo(this.package_name);
            data.description = this.description;
            // The list reference is shared, not duplicated, so adding or removing materials on the
            // copy also changes the original.
            data.list = this.list;

            return data;
        }

        /// <summary>
        /// List.Contains compares case-sensitively here, unlike the manager's name lookups.
        /// </summary>
        public bool HasMaterial(string matName)
        {
            return list.Contains(matName);
        }

        /// <summary>
        /// Keeps the list free of exact duplicates; a name differing only in case is still added.
        /// </summary>
        public void AddMaterial(string matName)
        {
            if (list.Contains(matName) == false)
            {
                list.Add(matName);
            }
        }

        /// <summary>
        /// List.Remove drops only the first match.
        /// </summary>
        public void RemoveMaterial(string matName)
        {
            if (list.Contains(matName))
            {
                list.Remove(matName);
            }
        }
    }

    [System.Serializable]
    public class MaterialPackBuildInfo : MaterialPackInfo
    {
        public bool showMaterialsInspector = false;
        public bool showCategoriesInspector = false;
        public bool showTagsInspector = false;
        [Space]
        public List<string> categoryFilter = new List<string>();
        public List<string> tagFilter = new List<string>();
        public bool enableExport = true;

        public MaterialPackBuildInfo()
        {

        }

        public MaterialPackBuildInfo(string name)
            : base(name)
        {
        }


        public bool HasCategory(string category)
        {
            return categoryFilter.Contains(category);
        }

        /// <summary>
        /// Adds or removes the category so it appears at most once; adding an existing one or
        /// removing a missing one does nothing.
        /// </summary>
        public void SetCategory(string category, bool value)
        {
            if (value)
            {
                if (categoryFilter.Contains(category) == false)
                {
                    categoryFilter.Add(category);
                }
            }

            else
            {
                if (categoryFilter.Contains(category))
                {
                    categoryFilter.Remove(category);
                }
            }
        }

        public bool HasTag(string tag)
        {
            return tagFilter.Contains(tag);
        }

        public void SetTag(string tag, bool value)
        {
            if (value)
            {
                if (tagFilter.Contains(tag) == false)
                {
                    tagFilter.Add(tag);
                }
            }
            else
            {
                if (tagFilter.Contains(tag))
                {
                    tagFilter.Remove(tag);
                }
            }
        }

        /// <summary>
        /// Replaces list with the names of every material matching both filters, sorted
        /// case-insensitively, so beta, Alpha, gamma becomes Alpha, beta, gamma. No name filter is
        /// applied.
        /// </summary>
        public void RebuildMaterialList()
        {
            List<MaterialInfo> infoList = MaterialsInfoManager.instance.GetFilteredMaterialList(categoryFilter, tagFilter, null);

            list = (from MaterialInfo x in infoList select x.name).OrderBy(x => x.ToLower()).ToList();
        }
    }

    public struct MetaFlag
    {
        public string name;
        public string description;

        public MetaFlag(string m, string d)
        {
            name = m;
            description = d;
        }
    }

    public class PackagesInfoList
    {
        public List<MaterialPackBuildInfo> list = new List<MaterialPackBuildInfo>();
        public PackagesInfoList()
        {
        }
    }

    public class MaterialsInfoManager : GenericSettings<MaterialsInfoManager>
    {
        [Tooltip("Enable Material Info show & edit in material inspector")]
        public bool enableMaterialInspector;

        [Space]
        public string databasePath = "Database/";

        [Tooltip("Path of materials inside the Unity project (relative to project folder)")]
        public string materialsAssetPath = "Assets/FrameS";

        [Tooltip("Path to save .vecmat converted files")]
        public string vecmatExportPath = "Vecmat";

        [Space]
        public string jsonFileName = "materialInfo.json";
        public string tagsFileName = "tags.txt";
        public string categoriesFileName = "categories.txt";
        public string packagesFileName = "packages.txt";

        /// <summary>
        /// Three fixed metadata flags, each a name with a display description.
        /// </summary>
        [HideInInspector]
        public List<MetaFlag> metaFlags = new List<MetaFlag>(){
            new MetaFlag("SecondaryColor","Edit Secondary Color"),
            new MetaFlag("Opacity","Edit Opacity" ),
            new MetaFlag("SelfIllum","Self Illuminable")
        };

        // INTERNAL

        private class MaterialsInfoList
        {
            public List<MaterialInfo> list = new List<MaterialInfo>();
        }

        [Space]
        [HideInInspector]
        public PackagesInfoList packages = new PackagesInfoList();

        /// <summary>
        /// Created lazily by any accessor that finds it null, and replaced with an empty list by
        /// LoadMaterialsInfo.
        /// </summary>
        private MaterialsInfoList materialsInfo;
        private List<string> tags;
        private List<string> categories;

        private string jsonFilePath { get { return Path.Combine(databasePath, jsonFileName); } }
        private string tagsFilePath { get { return Path.Combine(databasePath, tagsFileName); } }
        private string categoriesFilePath { get { return Path.Combine(databasePath, categoriesFileName); } }
        private string packagesFilePath { get { return Path.Combine(databasePath, packagesFileName); } }

        /// <summary>
        /// Combines databasePath, "Bundles" and the current build platform's name, in that order.
        /// </summary>
        public string bundleSavePathForPlatform { get { return IOUtility.PathCombine(IOUtility.PathCombine(databasePath, "Bundles"), ApplicationExtension.GetPlatformName(ApplicationExtension.buildPlatform)); } }

        /// <summary>
        /// Returns the live list, so a caller's changes alter the manager's own list; null until
        /// Init has run.
        /// </summary>
        public List<string> GetTagsList() { return tags; }
        public List<string> GetCategoryList() { return categories; }

        /// <summary>
        /// Splitting on both characters with empty entries removed treats Windows and Unix line
        /// ends alike and drops blank lines; lines holding only spaces are kept.
        /// </summary>
        char[] rowSeparator = { '\n', '\r' };

        /// <summary>
        /// Tags and categories are read first; then the material list and the packages are reset to
        /// empty.
        /// </summary>
        public override void Init()
        {
            base.Init();
            LoadTagsAndCategories();
            LoadMaterialsInfo();
            LoadPackagesInfo();
        }

        void LoadTagsAndCategories()
        {
            // A missing file gives an empty list, not null.
            if (File.Exists(tagsFilePath))
            {
                string[] rows = File.ReadAllText(tagsFilePath).Split(rowSeparator, System.StringSplitOptions.RemoveEmptyEntries);
                tags = new List<string>(rows);
            }
            else
            {
                tags = new List<string>();
            }

            if (File.Exists(categoriesFilePath))
            {
                string[] rows = File.ReadAllText(categoriesFilePath).Split(rowSeparator, System.StringSplitOptions.RemoveEmptyEntries);
                categories = new List<string>(rows);
            }
            else
            {
                categories = new List<string>();
            }
        }

        public void LoadMaterialsInfo()
        {
            // Discards any entries added through SetMaterialInfo; nothing is read from disk here.
            materialsInfo = new MaterialsInfoList();
        }

        public string GetMaterialsInfoJson()
        {
            return "";
        }

        public void SaveMaterialsInfo()
        {
        }

        public void LoadPackagesInfo()
        {
            // Replaces packages with an empty list, dropping any packs held in the serialized
            // field.
            packages = new PackagesInfoList();
        }

        public void SavePackagesInfo()
        {
        }

        public MaterialInfo GetMaterialInfo(string name)
        {
            if (materialsInfo == null)
            {
                LoadMaterialsInfo();
            }

            // Both names are lowered before comparing, so "Oak" finds an entry named "oak"; a null
            // name here or in an entry throws.
            MaterialInfo info = materialsInfo.list.Find(x => x.name.ToLower() == name.ToLower());
            if (info == null)
            {
                // The new MaterialInfo is not added to the list; pass it to SetMaterialInfo to
                // keep it.
                info = new MaterialInfo(name);
            }

            return info;
        }

        public void SetMaterialInfo(MaterialInfo info)
        {
            if (materialsInfo == null)
            {
                LoadMaterialsInfo();
            }

            // erase old version
            int index = materialsInfo.list.FindIndex(x => x.name.ToLower() == info.name.ToLower());
            if( index >= 0 )
            {
                materialsInfo.list.RemoveAt(index);
            }

            materialsInfo.list.Add(info);
        }

        public List<MaterialInfo> GetFilteredMaterialList( List<string> categoriesFilter = null, List<string> tagsFilter = null, string nameFilter = null)
        {
            if (materialsInfo == null)
            {
                LoadMaterialsInfo();
            }

            // Returns a new list, but the MaterialInfo objects in it are the stored ones.
            return materialsInfo.list.FindAll(x => x.MatchFilters(categoriesFilter, tagsFilter, nameFilter));
        }
    }
}
