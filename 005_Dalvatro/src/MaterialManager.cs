/*
 * Keeps a catalogue of paintable materials and the runtime Material instances assigned to model
 * renderers, counting references at two levels. MatData entries in allMaterials count uses of each
 * Material instance. BaseMaterialInfo.refCount counts uses of each catalogue entry and unloads
 * custom entries when it reaches zero. Painting goes through one paint material: CreatePaintMat
 * clones a catalogue material, PreviewMat shows it on a target after backing up the old materials,
 * and AssignMat commits it, moving references from the old materials to the new one. Coroutines
 * load custom material files from disk into catalogue entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;

using Dorlenia;
using Dorlenia.Lib3D;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendMaterials;
using Dorlenia.ExtendGameObjects;
using FrameS;

/// <summary>
/// Awake must run before the default index, default id or DEFAULT_CAT are read, because it is the
/// only code here that sets them.
/// </summary>
public class MaterialManager : MonoBehaviour
{
    /// <summary>
    /// One catalogue entry. description is the key matched against file names, deserialized header
    /// key names and NetworkableMatData.matName.
    /// </summary>
    [Serializable]
    public class BaseMaterialInfo
    {
        public string description;
        [DisableInInspector]
        public bool downloaded = true;

        public string customDisplayName;
        /// <summary>
        /// Falls back to description when customDisplayName is null or empty.
        /// </summary>
        public string displayName { get { if(!string.IsNullOrEmpty(customDisplayName)) return customDisplayName; else return description; } }
        public string category;

        public Material mat;
        /// <summary>
        /// When set, SetSelfIllumMaterialStatus toggles emission on in-use materials whose id
        /// matches this entry.
        /// </summary>
        public bool illuminabile;

        /// <summary>
        /// Set for entries that come from custom material files. FreeReferencesBaseMaterial unloads
        /// only these entries when their count reaches zero.
        /// </summary>
        public bool customUserMat;
        [DisableInInspector]
        public ulong fileSize;

        /// <summary>
        /// Raised by AddReferencesBaseMaterial and lowered by FreeReferencesBaseMaterial. It counts
        /// renderer uses, UI copies and temporary holds together.
        /// </summary>
        [DisableInInspector]
        public int refCount;

        [HideInInspector]
        public DorleniaMaterialFormat dorleniaMaterial;

        /// <summary>
        /// True only for entries that are neither shared nor custom.
        /// </summary>
        internal bool hardcoded { get { return !shared && !customUserMat; } }
        [DisableInInspector]
        public bool shared;
        [DisableInInspector]
        public bool invalid;
        /// <summary>
        /// Only downloaded custom entries that are not shared qualify.
        /// </summary>
        internal bool isDeletable { get { return customUserMat && downloaded && !shared; } }
    }

    /// <summary>
    /// The position of an entry in this list is its managed index. This class only appends to the
    /// list, so indexes already handed out keep pointing at the same entry.
    /// </summary>
    public List<BaseMaterialInfo> BaseMaterialList = new List<BaseMaterialInfo>();
    /// <summary>
    /// Material instances currently in use, each with its own count. ReleaseMat removes an entry
    /// once its count drops to zero or below.
    /// </summary>
    List<MatData> allMaterials = new List<MatData>();

    /// <summary>
    /// Awake finds this material by reference in BaseMaterialList and falls back to entry 0 if it
    /// is absent.
    /// </summary>
    [TooltipAttribute("default material. IMPORTANT: must be one of the materials in shared mats list")]
    public Material defaultMaterial;
    public string defaultMatId { get; private set; }
    public int defaultMatManagedIndex { get; private set; }

    public const string CUSTOM_CAT = "Custom";
    /// <summary>
    /// Passed as the sub-mesh index to select every sub-mesh of every renderer under a target.
    /// </summary>
    public const int ALL_SUB_MESHES = -1;
    public static string DEFAULT_CAT { get; private set; }

    /// <summary>
    /// Multiplies the base color to get the emission on other materials. It is also the HDR
    /// intensity given to unreal-like materials that have no _AppData vector.
    /// </summary>
    public static readonly float EMISSIVE_FACTOR = 3.0f;
    /// <summary>
    /// When true, DoAssignMat and DoAssignMatNoRecurse neither back up nor release the materials
    /// they replace.
    /// </summary>
    bool stopRemoveMat;
    /// <summary>
    /// The current paint material. While it is set, it holds one reference in allMaterials and one
    /// on its catalogue entry.
    /// </summary>
    public MatData paintMatData { get; private set; }

    /// <summary>
    /// The latest snapshot from SaveBackupMaterialsForUndo. It stores material names and colors,
    /// not Material references.
    /// </summary>
    SharedMaterialStatus.SyncAllMat backupMatForUndo;
    /// <summary>
    /// The shared materials replaced by the current preview. ResetPreview restores them without
    /// changing any counts.
    /// </summary>
    List<MatBackupData> backupMaterials;
    TransformLabel previewTarget;
    int previewTargetIdx;

    /// <summary>
    /// Set by SetPickTarget and consumed by PickMat, which clears it.
    /// </summary>
    TransformLabel pickTarget;
    int pickTargetIdx;

    [HideInInspector]
    public Material matPickPreview;

    /// <summary>
    /// meshId holds a TransformLabel.transformIndex. ApplyBackupMaterials and FreeBackupMaterials
    /// use it as a position in the label array under the model root, so the two must match.
    /// </summary>
    public struct MatBackupData
    {
        public int meshId;
        public int subMeshIndex;
        public Material mat;

        public MatBackupData(int id, int subMeshIdx, Material m)
        {
            meshId = id;
            subMeshIndex = subMeshIdx;
            mat = m;
        }

    }

    /// <summary>
    /// Pairs a runtime Material with its usage count. id is the catalogue description used to find
    /// the matching BaseMaterialInfo, and stays empty unless a caller sets it or the material is
    /// the default.
    /// </summary>
    public class MatData
    {
        public Material mat;
        public int refCount;
        public string id = "";
        [System.Obsolete]
        public string bundleName;
        [System.Obsolete]
        public bool fromBundle { get { return !string.IsNullOrEmpty(bundleName);} }
    }

    /// <summary>
    /// Finds the default by reference equality. Example: if defaultMaterial is absent, it logs an
    /// error and uses entry 0, so the list must not be empty.
    /// </summary>
    private void Awake()
    {
        defaultMatManagedIndex = BaseMaterialList.FindIndex(x => x.mat == defaultMaterial);
        if(defaultMatManagedIndex<0)
        {
            Debug.LogError("il materiale default non e' fra quelli in lista!");
            defaultMatManagedIndex = 0;
        }
        defaultMatId = BaseMaterialList[defaultMatManagedIndex].mat.name;
        DEFAULT_CAT = BaseMaterialList[defaultMatManagedIndex].category;
    }

    /// <summary>
    /// Drops one catalogue reference per name. Unknown names are skipped, and a name listed twice
    /// is released twice.
    /// </summary>
    public void ReleaseCustomMaterials(IEnumerable<string> matNames)
    {
        foreach (var materialId in matNames)
        {
            var matInfo = BaseMaterialList.Find((x) => x.description == materialId);
            if (matInfo != null)
            {
                FreeReferencesBaseMaterial(matInfo);
            }
        }
    }

    /// <summary>
    /// Scans the custom material folder. For each material file it queues a loader when the entry
    /// is missing or unloaded, or only adds a reference when the entry is already loaded. Files
    /// excluded by the filter are just marked as present locally.
    /// </summary>
    public class AllCustomMaterialsOpener : SerialCoroutine
    {
        ContentProvider<List<string>> usedMaterials;
        bool increaseRefCount;
        public AllCustomMaterialsOpener(ContentProvider<List<string>> usedMaterials = null, bool increaseRefCount = false)
        {
            this.usedMaterials = usedMaterials;
            this.increaseRefCount = increaseRefCount;
        }

        protected override void DelayedInit()
        {
            // Creating the folder first lets GetFiles run on an empty folder instead of failing on
            // a missing path.
            if (!Directory.Exists(GenericSettings<Configuration>.instance.matCustomPath))
                Directory.CreateDirectory(GenericSettings<Configuration>.instance.matCustomPath);

            string[] files = Directory.GetFiles(GenericSettings<Configuration>.instance.matCustomPath);

            float beginTime = Time.realtimeSinceStartup;

            List<string> filterList = null;
            if (usedMaterials != null)
            {
                filterList = usedMaterials.GetContent();
            }


            foreach (var fb in files)
            {
                // The extension is lowercased before the comparison, so files match only if
                // DorleniaMaterialFormat.extension is lowercase.
                if (Path.GetExtension(fb).ToLowerInvariant() == DorleniaMaterialFormat.extension)
                {
                    var fName = Path.GetFileName(fb);
                    var matId = Path.GetFileNameWithoutExtension(fName);

                    var matInfo = ManagersHUB.instance.matMan.BaseMaterialList.Find((x) => x.description == matId);

                    // Filter entries are compared to the file name with its extension, while the
                    // catalogue lookup uses the name without it.
                    if (filterList == null || filterList.Contains(fName))
                    {
                        if (matInfo == null || matInfo.mat == null)
                        {
                            // The loader runs later as a child coroutine, so the catalogue entry
                            // is filled after DelayedInit has returned.
                            AddChildCoroutine(ManagersHUB.instance.matMan.LoaderCustomMatInManager(fb, null, increaseRefCount));
                        }
                        else
                        {
                            if (matInfo != null && increaseRefCount)
                                ManagersHUB.instance.matMan.AddReferencesBaseMaterial(matInfo);
                        }
                    }
                    else
                    {
                        // A file that is not in use still counts as present on disk for the
                        // download flags.
                        if (matInfo != null)
                            matInfo.downloaded = true;
                        else
                            Debug.LogWarning("not found in BaseMaterialList: " + matId);
                    }
                }
            }

            // Added after every loader, so in the serial sequence it reports the time taken by all
            // of them.
            if (verbose)
            {
                AddChildCoroutine(new DelegateCoroutine(() =>
                {
                    float elapsed = Time.realtimeSinceStartup - beginTime;
                    Debug.Log("Material load time= " + TimeUtility.FormatTimeSpan(System.TimeSpan.FromSeconds(elapsed), true));

                }));
            }

        }
    }

    /// <summary>
    /// Reads the file on a worker thread, then deserializes it. On success it fills or creates the
    /// catalogue entry keyed by the header's keyName, which may differ from the file name. On
    /// failure it only marks an existing entry, looked up by file name. The returned coroutine must
    /// be run for anything to happen.
    /// </summary>
    public CoroutineInterface LoaderCustomMatInManager(string fullPath, string expectedMatCategory = null, bool increaseRefCount = false)
    {
        VerbosePrint("LoaderCustomMatInManager " + fullPath);

        var serial = new SerialCoroutine();

        var readLib = new ReadBinaryFileThread(fullPath);
        serial.AddChildCoroutine(readLib);

        var deserializer = new DorleniaMaterialFormat.DeserializeCoroutine(readLib);
        serial.AddChildCoroutine(deserializer);

        deserializer.successEvent += () =>
        {
            var content = deserializer.GetContent();

            // Copies the current HDR intensities into _AppData, so that switching emission off and
            // on later restores them.
            UpdateAppDataInMaterialShader(content.material);

            var matName = content.header.keyName;
            var matInfo = BaseMaterialList.Find((x) => x.description == matName);

            // A new entry is appended only after its fields are filled, so the list never holds a
            // half-built entry from this path.
            bool exists = matInfo != null;

            if (matInfo == null)
            {
                Debug.LogWarning("material not present in BaseMaterialList, creating new");
                matInfo = new BaseMaterialInfo();
            }

            matInfo.description = matName;
            matInfo.customDisplayName = content.header.displayName;
            // A header with an empty category puts the material in CUSTOM_CAT.
            matInfo.category = !String.IsNullOrEmpty(content.header.category) ? content.header.category : CUSTOM_CAT;
            matInfo.mat = content.material;
            matInfo.dorleniaMaterial = content;

            matInfo.customUserMat = true;
            matInfo.downloaded = true;

            if(!exists)
            {
                BaseMaterialList.Add(matInfo);
            }


            // The reference is added only after the entry is in the list, for new and existing
            // entries alike.
            if (increaseRefCount)
                AddReferencesBaseMaterial(matInfo);

        };

        deserializer.failureEvent += (int errorCode, string errorMsg) =>
        {
            // The header is not available on failure, so the lookup uses the file name. When no
            // entry matches, nothing is added.
            string matName = Path.GetFileNameWithoutExtension(fullPath);
            var unlistedMat = BaseMaterialList.Find((x) => x.description == matName);
            if (unlistedMat != null)
            {
                unlistedMat.invalid = true;
                unlistedMat.customUserMat = true;
                unlistedMat.downloaded = true;
            }
        };

        return serial;
    }

    /// <summary>
    /// getter material category
    /// </summary>
    /// <param name="matName"></param>
    /// <returns></returns>
    public string GetMatCategory(string matName)
    {
        // Null or empty names and names not in the catalogue both map to CUSTOM_CAT.
        if(string.IsNullOrEmpty(matName))
        return CUSTOM_CAT;
        var matInfo = BaseMaterialList.FirstOrDefault(x => x.description == matName);
        if (matInfo == null)
            return CUSTOM_CAT;
        return matInfo.category;
    }

    /// <summary>
    /// Builds one flag per category that stays true only if every entry in it is downloaded.
    /// Example: entries (X, true) and (X, false) give X = false, whatever their order.
    /// </summary>
    public Dictionary<string, bool> getDictionaryCategoryDownloaded()
    {
        Dictionary<string,bool> catsDowloaded = new Dictionary<string,bool>();
        var list = ManagersHUB.instance.matMan.BaseMaterialList;
        for (int c = 0; c < list.Count; c++)
        {
            var materialInfo = list[c];
            if (!catsDowloaded.ContainsKey(materialInfo.category) && materialInfo != null)
            {
                catsDowloaded.Add(materialInfo.category, materialInfo.downloaded);
            }
            else
            {
                if (catsDowloaded[materialInfo.category] && !materialInfo.downloaded)
                {
                    catsDowloaded[materialInfo.category] = false;
                }
            }
        }

        return catsDowloaded;
    }

    /// <summary>
    /// Sets cut mode in three ways: through the extension method, through the _CutPlaneEnable float
    /// when the shader has it, and through the _CUTPLANE keyword.
    /// </summary>
    public static void EnableCutModeFlag(Material mat, bool enable)
    {
        mat.SetCutMode(enable);
        if (mat.HasProperty("_CutPlaneEnable"))
            mat.SetFloat("_CutPlaneEnable", enable ? 1 : 0);

        mat.SetKeyword("_CUTPLANE", enable);
    }


    void PreloadedMaterialReady(BaseMaterialInfo matData, CoroutineProvider<Material> matLoader)
    {
        Debug.LogError("PreloadedMaterialReady must be not called!!");
        matData.mat = new Material(matLoader.GetContent());
        matData.mat.shader = Shader.Find(matData.mat.shader.name);
    }

    void VerbosePrint(string msg)
    {
    }

    /// <param name="modelMatList">aggiunge le entry a SharedMaterialStatus,
    /// che va creata prima e con lo stesso GUID di model.
    /// SharedMaterialStatus andra' renderizzato prima di model</param>
    public void PrepareSingleMatForObject(LabelsRoot obj, DefaultCustomMaterialsData defaultMaterials,
                                          SharedMaterialStatus.SyncAllMat modelMatList, bool dynamicLoad = false)
    {
        // Uses only the TransformLabel on the defaults object and creates one NetworkableMatData
        // per entry of datas, with sharedMatIdx equal to that entry's position.
        TransformLabel component = defaultMaterials.GetComponent<TransformLabel>();
        if (component.rend != null)
        {
            for (int p = 0; p < defaultMaterials.datas.Length; p++)
            {
                var matDefData = defaultMaterials.datas[p];
                VerbosePrint("assign initial mat " + matDefData.materialName + " to " + component.rend.name);

                // An empty name selects the default. An unknown name logs a warning and also falls
                // back to the default.
                int managedIdxMat = defaultMatManagedIndex;
                if (!string.IsNullOrEmpty(matDefData.materialName))
                    managedIdxMat = FindManagedMatIndex(matDefData.materialName);

                if (managedIdxMat < 0)
                {
                    Debug.LogWarning("initial mat " + matDefData.materialName + " not found, using " + defaultMatId);
                    managedIdxMat = defaultMatManagedIndex;
                }

                SharedMaterialStatus.NetworkableMatData data = new SharedMaterialStatus.NetworkableMatData()
                {
                    idObj = obj.objId,
                    idTransform = component.transformIndex,

                    sharedMatIdx = p,
                    matName = BaseMaterialList[managedIdxMat].description,
                    col = matDefData.baseColor
                };


                modelMatList.Add(data);

                // With dynamicLoad the record is also registered in the global status list and
                // applied at once. Otherwise the caller only receives it in modelMatList.
                if (dynamicLoad)
                {
                    ManagersHUB.instance.sharedMatStatus.allMatStatus.Add(data);
                    ManagersHUB.instance.matMan.AssignMatFromRemote(data, obj);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first entry whose description matches, or -1 for an empty or unknown name.
    /// </summary>
    int FindManagedMatIndex(string matName)
    {
        if(string.IsNullOrEmpty(matName))
            return -1;
        return BaseMaterialList.FindIndex(x => x.description == matName);
    }

    /// <summary>
    /// Restores any preview first and releases the old paint material. It then clones the catalogue
    /// Material, so color edits never change the catalogue copy. Example: an unknown or unloaded
    /// name logs a warning and clones the default entry instead.
    /// </summary>
    public void CreatePaintMat(string matName, bool updateColorPicker = false)
    {
        ResetPreview();

        ReleaseMat(paintMatData);

        var managedIdxMat = FindManagedMatIndex(matName);

        if (managedIdxMat >= BaseMaterialList.Count || managedIdxMat < 0)
        {
            Debug.LogWarning("Invalid material name " + matName);
            managedIdxMat = defaultMatManagedIndex;
            matName = defaultMatId;
        }
        if (BaseMaterialList[managedIdxMat].mat == null)
        {
            Debug.LogWarning(matName + " not loaded");

            managedIdxMat = defaultMatManagedIndex;
            matName = defaultMatId;
        }

        Material m = new Material(BaseMaterialList[managedIdxMat].mat);
        VerbosePrint("CreatePaintMat new material " + m.name);
        // Passing the managed index adds one catalogue reference without a name lookup.
        paintMatData = AddMat(m, managedIdxMat);
        // id is set to the resolved name, so later lookups by id (DoAssignMat, ReleaseMat) find
        // the catalogue entry.
        paintMatData.id = matName;

        paintMatData.mat.UpdateMaterialProperties();
    }

    /// <summary>
    /// An out-of-range index logs an error and falls back to the default entry before the
    /// name-based path runs.
    /// </summary>
    void CreatePaintMatFromManagedIndex(int managedIdxMat, bool updateColorPicker = false)
    {
        if (managedIdxMat < 0 || managedIdxMat >= BaseMaterialList.Count)
        {
            Debug.LogError("invalid material index " + managedIdxMat);
            managedIdxMat = defaultMatManagedIndex;
        }

        var desc = BaseMaterialList[managedIdxMat].description;
        CreatePaintMat(desc, updateColorPicker);
    }

    /// <summary>
    /// Returns a tracked clone for UI use that holds one reference. It must be returned through
    /// FreeMatForUI. Returns null when the entry is not loaded.
    /// </summary>
    public MatData GetMatForUI(BaseMaterialInfo matInfo, bool forceOpaque = false)
    {
        if (matInfo.mat == null)
        {
            Debug.LogError("Material null in call to GetMatForUI( " + matInfo.description);
            return null;
        }

        Material m = new Material(matInfo.mat);

        if (forceOpaque)
        {
            {
                // Forces opaque blending only when there is no deserialized data or the header
                // shader is MasterGlass.
                if(matInfo.dorleniaMaterial == null || matInfo.dorleniaMaterial.header.shader == DorleniaMaterialHeader.ShaderTypes.MasterGlass)
                    m.SetBlendMode(MaterialExtensions.BlendMode.Opaque);
            }
        }

        m.UpdateMaterialProperties();

        var mat = AddMat(m);
        // id is set to the clone's name, which ReleaseMat later uses to find the catalogue entry
        // to release.
        mat.id = m.name;
        return mat;
    }

    public void FreeMatForUI(MatData data)
    {
        ReleaseMat(data);
    }

    /// <summary>
    /// With createNew the paint material is replaced by a fresh clone first, so renderers already
    /// using the old paint material keep its color. Alpha is kept from the paint material: painting
    /// (1,0,0,1) over alpha 0.5 gives (1,0,0,0.5).
    /// </summary>
    public void SetPaintColor(Color paintColor, bool createNew = true)
    {
        {
            if (paintMatData != null)
            {
                if (createNew)
                    CreatePaintMat(paintMatData.id);

                var col = paintColor;
                col.a = paintMatData.mat.color.a;
                paintMatData.mat.color = col;
            }
        }
    }

    public string paintMatName
    {
        get
        {
            // Returns an empty string when there is no paint material.
            if (paintMatData == null)
                return "";

            return paintMatData.id;
        }
    }

    public Material paintMaterial
    {
        get
        {
            if (paintMatData == null)
                return null;

            return paintMatData.mat;
        }
    }

    public SharedMaterialStatus.SyncAllMat GetBackupMaterialsForUndo()
    {
        return backupMatForUndo;
    }

    /// <summary>
    /// Records material name and _Color for the sub-meshes of target and its children that a paint
    /// would replace. It uses the same selection as AssignMaterialToRenderers.
    /// </summary>
    public void SaveBackupMaterialsForUndo(TransformLabel target, int multiMatIdx)
    {
        long idObj = target.modelRoot.objId;
        var targetList = target.GetComponentsInChildren<TransformLabel>(true);

        SharedMaterialStatus.SyncAllMat backups = new SharedMaterialStatus.SyncAllMat();

        foreach (var item in targetList)
        {
            if (item.rend == null)
                continue;

            // Example: with three labels and index 1, every sub-mesh of each label is recorded. A
            // single label with index 1 records only sub-mesh 1.
            if (multiMatIdx == -1 || targetList.Length > 1)
            {
                for (int i = 0; i < item.subMeshCount; i++)
                {
                    var data = new SharedMaterialStatus.NetworkableMatData()
                    {
                        idObj = idObj,
                        idTransform = item.transformIndex,

                        sharedMatIdx = i
                    };

                    var mat = item.rend.GetSharedMaterial(data.sharedMatIdx);
                    data.matName = mat.name;
                    data.col = mat.GetColor("_Color");

                    backups.Add(data);
                }
            }
            else
            {
                var data = new SharedMaterialStatus.NetworkableMatData()
                {
                    idObj = idObj,
                    idTransform = item.transformIndex,

                    sharedMatIdx = multiMatIdx
                };
                var mat = item.rend.GetSharedMaterial(data.sharedMatIdx);
                data.matName = mat.name;
                data.col = mat.GetColor("_Color");

                backups.Add(data);
            }

        }

        backupMatForUndo = backups;
    }

    /// <summary>
    /// First queues loading of every distinct material name, then one assignment per record. The
    /// model is found from the first record's idObj, so backups must not be empty. If the model is
    /// missing, only the loading step is queued.
    /// </summary>
    public BaseCoroutine ApplyBackupMaterialsForUndo(SharedMaterialStatus.SyncAllMat backups)
    {
        var serial = new SerialCoroutine();

        var dist = backups.Select(x => x.matName).Distinct().ToList();
        serial.AddChildCoroutine(new CheckAndLoadMaterialsCoroutine(null, new BasicContentProvider<List<string>>(dist), true, true));

        var modelId = backups[0].idObj;
        var nave = ManagersHUB.instance.modelsMan.FindNaveById(modelId);
        if(nave?.gameObject != null)
        {
            var root = nave.gameObject;
            var rootLabel = root.GetComponent<LabelsRoot>();

            foreach(var data in backups)
            {
                serial.AddChildCoroutine(new LoadAndAssignMaterialCoroutine(data.matName, data.col, root, data.idTransform, data.sharedMatIdx));
            }
        }

        return serial;
    }

    /// <summary>
    /// Stores Material references rather than names, using the same sub-mesh selection as
    /// CountRenderers. Labels without a renderer add nothing.
    /// </summary>
    public List<MatBackupData> SaveBackupMaterials(TransformLabel target, int multiMatIdx)
    {
        var targetList = target.GetComponentsInChildren<TransformLabel>(true);
        List<MatBackupData> backups = new List<MatBackupData>(targetList.Length);

        foreach (var item in targetList)
        {
            if (multiMatIdx == -1 || targetList.Length > 1)
            {
                for (int i = 0; i < item.subMeshCount; i++)
                {
                    if(item.rend != null)
                        backups.Add(new MatBackupData(item.transformIndex, i, item.rend.GetSharedMaterial(i)));
                }
            }
            else
            {
                if (item.rend != null)
                    backups.Add(new MatBackupData(item.transformIndex, multiMatIdx, item.rend.GetSharedMaterial(multiMatIdx)));
            }

        }

        return backups;
    }

    /// <summary>
    /// Puts the saved references back on the renderers and changes no counts.
    /// </summary>
    public void ApplyBackupMaterials(TransformLabel target, List<MatBackupData> backups)
    {
        if (backups == null)
            return;

        var targetList = target.modelRoot.GetComponentsInChildren<TransformLabel>(true);
        foreach (var item in backups)
        {
            var tLabel = targetList[item.meshId];

            if (tLabel.rend != null)
                tLabel.rend.SetSharedMaterial(item.mat, item.subMeshIndex);
        }
    }

    /// <summary>
    /// Drops one reference per recorded sub-mesh through RemoveMat. Materials not tracked in
    /// allMaterials log a warning and are skipped.
    /// </summary>
    void FreeBackupMaterials(TransformLabel target, List<MatBackupData> backups)
    {
        if (backups == null)
            return;

        var targetList = target.modelRoot.GetComponentsInChildren<TransformLabel>(true);
        foreach (var item in backups)
        {
            var tLabel = targetList[item.meshId];
            if (tLabel.rend != null && item.mat != null)
            {
                RemoveMat(item.mat, target, 1);
            }
        }
    }

    /// <summary>
    /// Releases the references held by every sub-mesh under target. The renderers keep their
    /// assigned materials.
    /// </summary>
    public void DestroyAllMaterials(TransformLabel target)
    {
        var backups = SaveBackupMaterials(target, ALL_SUB_MESHES);
        VerbosePrint("DestroyAllMaterials " + target.name);
        FreeBackupMaterials(target, backups);
    }

    /// <summary>
    /// Iterates a copy because ReleaseMat removes entries. Releasing by the full count forces each
    /// entry's destruction, and the same amount is taken from the catalogue entry.
    /// </summary>
    public void DestroyAllCustomMaterials()
    {
        foreach (var data in new List<MatData>(allMaterials))
        {
            ReleaseMat(data, null, data.refCount);
        }
    }

    /// <summary>
    /// Clears the preview state even when there was nothing to restore.
    /// </summary>
    public void ResetPreview()
    {
        if (previewTarget != null && backupMaterials != null)
        {
            ApplyBackupMaterials(previewTarget, backupMaterials);
        }

        backupMaterials = null;
        previewTarget = null;
        previewTargetIdx = 0;
    }

    public TransformLabel GetPreviewTarget()
    {
        return previewTarget;
    }

    /// <summary>
    /// Calling it again with the same target and index does nothing. Otherwise the previous preview
    /// is undone, the current materials are backed up for restore and undo, and the paint material
    /// is applied without counting references. paintMatData must be set.
    /// </summary>
    public void PreviewMat(TransformLabel target, int idx)
    {
        if(target == previewTarget && idx == previewTargetIdx)
            return;

        ResetPreview();

        previewTarget = target;
        previewTargetIdx = idx;

        backupMaterials = SaveBackupMaterials(target, idx);
        SaveBackupMaterialsForUndo(target, previewTargetIdx);

        if (paintMatData.mat != null)
            AssignMaterialToRenderers(paintMatData.mat, target, idx);
    }

    /// <summary>
    /// Commits the paint material. Old materials are backed up before the assignment overwrites
    /// them, and released only after the new references are counted. This order keeps a paint
    /// material that was also the old material from reaching zero.
    /// </summary>
    void DoAssignMat(TransformLabel target, int multiMatIdx)
    {
        List<MatBackupData> backups = null;

        if (!stopRemoveMat)
            backups = SaveBackupMaterials(target, multiMatIdx);

        VerbosePrint("DoAssignMat " + paintMatData.mat.name + " to " + target.name);

        //cerco base mat info
        var matInfo = BaseMaterialList.FirstOrDefault(x => x.description == paintMatData.id);
        // When the paint id has no catalogue entry, entry 0 receives the catalogue references.
        if (matInfo == null) matInfo = BaseMaterialList[0];

        int num = AssignMaterialToRenderers(paintMatData.mat, target, multiMatIdx);

        // Example: two labels with three sub-meshes each give num = 6, so both counts rise by 6.
        paintMatData.refCount += num;
        VerbosePrint("DoAssignMat " + paintMatData.mat.name + " meshNum=" + num + " new refCount=" + paintMatData.refCount);

        AddReferencesBaseMaterial(matInfo, num);

        if (!stopRemoveMat)
        {
            FreeBackupMaterials(target, backups);
        }
    }

    /// <summary>
    /// Assigns only to target's own renderer, without descending to children. -1 is rejected
    /// because only one sub-mesh is replaced and released.
    /// </summary>
    void DoAssignMatNoRecurse(TransformLabel target, int multiMatIdx)
    {
        if(multiMatIdx == -1)
        {
            Debug.LogWarning("unsupported multiMatIndex ALL value");
            return;
        }

        MatBackupData? backups = null;

        if (!stopRemoveMat && target.rend != null)
            backups = new MatBackupData(target.transformIndex, multiMatIdx, target.rend.GetSharedMaterial(multiMatIdx));

        VerbosePrint("DoAssignMatNoRecurse " + paintMatData.mat.name + " to " + target.name);

        //cerco base mat info
        var matInfo = BaseMaterialList.FirstOrDefault(x => x.description == paintMatData.id);
        if (matInfo == null) matInfo = BaseMaterialList[0];

        target.rend.SetSharedMaterial(paintMatData.mat, multiMatIdx);

        paintMatData.refCount++;
        VerbosePrint("DoAssignMatNoRecurse " + paintMatData.mat.name + ", new refCount=" + paintMatData.refCount);

        AddReferencesBaseMaterial(matInfo);

        if (!stopRemoveMat && backups != null)
        {
            RemoveMat(backups.Value.mat, target, 1);
        }
    }

    /// <summary>
    /// Commits the current preview. ResetPreview runs first so the renderers hold their original
    /// materials again. Otherwise DoAssignMat would back up and release the uncounted preview
    /// material instead.
    /// </summary>
    public void AssignMat(bool resetMat = false, bool propagateRpc = true, bool saveForUndo = false)
    {
        if (previewTarget == null) return;

        var target = previewTarget;

        int multiMatIdx = previewTargetIdx;

        // When nothing would receive the material, the preview stays in place.
        if (CountRenderers(target, previewTargetIdx) <= 0) return;

        ResetPreview();

        DoAssignMat(target, multiMatIdx);
    }

    /// <summary>
    /// Assigns the default material through the paint path. This leaves the default as the paint
    /// material.
    /// </summary>
    public void ResetMat(SharedMaterialStatus.NetworkableMatData data, LabelsRoot root)
    {
        var tLabel = TransformLabel.FindObjectFromTransformId(root, data.idTransform);

        if (tLabel != null)
        {
            if (CountRenderers(tLabel, data.sharedMatIdx) <= 0) return;

            CreatePaintMatFromManagedIndex(defaultMatManagedIndex);
            DoAssignMat(tLabel, data.sharedMatIdx);
        }
    }

    /// <summary>
    /// Makes the named material the paint material for a moment, assigns it, then puts the previous
    /// paint material back. AddMat on the previous one beforehand offsets the release inside
    /// CreatePaintMat, so it survives.
    /// </summary>
    public void DirectAssignMat(string matName, Color color, TransformLabel target, int submeshIdx)
    {
        if (target == null) return;
        if (CountRenderers(target, submeshIdx) <= 0) return;

        //salvo paint mat
        MatData currentPaintMat = null;
        if (paintMatData != null)
            currentPaintMat = AddMat(paintMatData.mat);

        CreatePaintMat(matName);
        //salvo ritmpoaneamnete risetera
        MatData toAssignMat = paintMatData;
        // createNew is false so the clone just made is colored, not replaced by another clone.
        SetPaintColor(color, false);
        paintMatData.mat.UpdateMaterialProperties();

        DoAssignMat(target, submeshIdx);

        paintMatData = currentPaintMat;
        //libera
        if (toAssignMat != null)
            ReleaseMat(toAssignMat);
    }

    public void AssignMatFromRemote(SharedMaterialStatus.NetworkableMatData data, LabelsRoot root)
    {
        // A target that is not found is passed on as null, and DirectAssignMat then returns
        // without doing anything.
        var target = TransformLabel.FindObjectFromTransformId(root, data.idTransform);

        {
            DirectAssignMat(data.matName, data.col, target, data.sharedMatIdx);
        }
    }

    public bool CheckAssignedMatNoRecurse(SharedMaterialStatus.NetworkableMatData data, GameObject obj = null)
    {
        // Returns true when there is no renderer to check. Otherwise it needs both a matching name
        // and a color equal within tolerance.
        var rend = obj?.GetComponent<Renderer>();

        if (rend == null)
            return true;

        var mat = rend.GetSharedMaterial(data.sharedMatIdx);

        if (mat != null && mat.name == data.matName && mat.color.ApproximatelyRGBA(data.col))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Assegna un materiale al momento della Loaded remota o simulata
    /// </summary>
    /// <param name="data"></param>
    /// <param name="obj">GameObject passato diverrso da null nel caso di simulazione</param>
    public void AssignMatNoRecurse(SharedMaterialStatus.NetworkableMatData data, GameObject obj = null)
    {
        //found?
        var target = obj?.GetComponent<TransformLabel>();

        // With no usable obj, the model is found by idObj and the label by idTransform within it.
        if (target == null)
        {
            //ricerca nello scenario
            var nave = ManagersHUB.instance.modelsMan.FindNaveById(data.idObj);
            if(nave != null && nave.gameObject != null)
            {
                obj = nave.gameObject;
                target = TransformLabel.FindObjectFromTransformId(obj.GetComponent<LabelsRoot>(), data.idTransform);
            }

            if(target == null)
            {
                Debug.LogWarning("missing object guid=" + data.idObj + ", mesh=" + data.idTransform);
                return;
            }
        }

        
        // Skipping a material that already matches avoids a pointless swap of references.
        var mat = target.rend.GetSharedMaterial(data.sharedMatIdx);
        if (mat != null && mat.name == data.matName && mat.color.ApproximatelyRGBA(data.col))
        {
            //GIA' IMPOSTATO, NON RIASSEGNO
            return;
        }

        //MATERIALE DIVERSO DA CAMBIARE!
        //salvo paint mat
        MatData currentPaintMat = null;
        // Same temporary swap of the paint material as in DirectAssignMat, but assigning only to
        // the single renderer.
        if (paintMatData != null)
            currentPaintMat = AddMat(paintMatData.mat);

        CreatePaintMat(data.matName);
        //salvo ritmpoaneamnete risetera
        MatData toAssignMat = paintMatData;
        SetPaintColor(data.col, false);
        paintMatData.mat.UpdateMaterialProperties();

        DoAssignMatNoRecurse(target, data.sharedMatIdx);

        paintMatData = currentPaintMat;
        //libera
        if (toAssignMat != null)
            ReleaseMat(toAssignMat);

    }

    /// <summary>
    /// Picks the source material as the paint material, then previews and commits it on target with
    /// the same index.
    /// </summary>
    public void AssignSameMaterialAs(TransformLabel source, TransformLabel target, int idx = 0)
    {
        SetPickTarget(source, idx);
        PickMat();
        if (paintMatData != null)
        {
            PreviewMat(target, idx);
            AssignMat(false, true);
        }
    }

    /// <summary>
    /// Index -1 maps to sub-mesh 0 for the pick preview material.
    /// </summary>
    public void SetPickTarget(TransformLabel target, int idx)
    {
        pickTarget = target;
        pickTargetIdx = idx;

        var rend = target.GetComponent<Renderer>();
        if (rend != null)
        {
            matPickPreview = rend.GetSharedMaterial(idx == -1 ? 0 : idx);
        }
    }

    /// <summary>
    /// Makes the source's Material itself, not a copy, the paint material. The new reference is
    /// added before the old one is released, so picking the current paint material does not drop
    /// its count to zero.
    /// </summary>
    public void PickMat()
    {
        if (pickTarget == null) return;

        var target = pickTarget;
        pickTarget = null;
        matPickPreview = null;

        if (target.rend != null)
        {
            var pickedMatData = AddMat(target.rend.GetSharedMaterial(pickTargetIdx == -1 ? 0 : pickTargetIdx));
            ReleaseMat(paintMatData);
            paintMatData = pickedMatData;
        }
    }

    /// <summary>
    /// Counts the sub-meshes that AssignMaterialToRenderers would touch. Example: one label with
    /// four sub-meshes counts 4 with index -1 and 1 with index 2.
    /// </summary>
    public int CountRenderers(TransformLabel target, int multiMatIdx)
    {
        var targetList = target.GetComponentsInChildren<TransformLabel>(true);

        int count = 0;

        foreach (var item in targetList)
        {
            if (item.rend == null)
                continue;

            if (multiMatIdx == -1 || targetList.Length > 1)
            {
                count += item.subMeshCount;
            }
            else
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// Returns the number of sub-meshes assigned and leaves all counts to the caller.
    /// </summary>
    public int AssignMaterialToRenderers(Material mat, TransformLabel target, int multiMatIdx)
    {
        var targetList = target.GetComponentsInChildren<TransformLabel>(true);

        int count = 0;

        foreach(var item in targetList)
        {
            if (item.rend == null)
                continue;

            if (multiMatIdx == -1 || targetList.Length > 1)
            {
                for (int i = 0; i < item.subMeshCount; i++)
                {
                    item.rend.SetSharedMaterial(mat, i);
                }
                count += item.subMeshCount;
            }
            else
            {
                item.rend.SetSharedMaterial(mat, multiMatIdx);
                count++;
            }
        }

        return count;
    }


    /// <summary>
    /// se trova un material lo restituisce
    /// </summary>
    /// <param name="mat"></param>
    /// <returns></returns>
    private MatData FindMat(Material mat)
    {
        // Matches by reference, so two clones with the same name are separate entries.
        return allMaterials.Find(x => x.mat == mat);
    }

    /// <summary>
    /// Finds or creates the tracking entry, adds one use, and adds one catalogue reference. The
    /// catalogue entry is found by the material's name when no index is given.
    /// </summary>
    private MatData AddMat(Material newMat, int indexInBaseMaterial = -1)
    {
        if (newMat == null)
        {
            Debug.LogError("errore logico, chiamata non valida");
        }
        else
            VerbosePrint("AddMat " + newMat.name);

        var matData = FindMat(newMat);

        if (matData == null)
        {
            VerbosePrint("\tnew entry " + newMat.name);
            matData = new MatData
            {
                mat = newMat,
            };
            if (newMat == defaultMaterial)
            {
                // Only the default material gets an id here. Other new entries keep an empty id
                // until the caller sets one.
                matData.id = defaultMatId;
            }
            allMaterials.Add(matData);
        }

        matData.refCount++;

        VerbosePrint("AddMat " + newMat.name + " new refCount= " + matData.refCount);

        if (indexInBaseMaterial < 0)
        {
            indexInBaseMaterial = FindManagedMatIndex(newMat.name);
            if (indexInBaseMaterial < 0)
                Debug.LogError(newMat.name + " not found in BaseMaterialList");
        }

        AddReferencesBaseMaterial(indexInBaseMaterial);

        return matData;
    }

    /// <summary>
    /// Subtracts numMesh from the count. At zero or below the entry is removed and its Material
    /// destroyed after 0.5 s. The matching catalogue entry, found by id, drops numMesh references
    /// too; an empty or unknown id releases nothing there.
    /// </summary>
    private void ReleaseMat(MatData data, TransformLabel label = null, int numMesh = 1)
    {
        if (data == null)
            return;

        if (data.mat == null)
        {
            Debug.LogError("data.mat == null");
            return;
        }

        VerbosePrint("ReleaseMat " + data.mat.name + " meshNum=" + numMesh + " refCount(pre decrement)=" + data.refCount);
        data.refCount -= numMesh;

        VerbosePrint("ReleaseMat " + data.mat.name + " refCount(post decrement)=" + data.refCount);
        if (data.refCount <= 0)
        {
            VerbosePrint("\tdestroy");
            // Materials named like the default are never destroyed, only untracked.
            if(data.mat.name != defaultMaterial.name)
                GameObject.Destroy(data.mat, 0.5f);
            data.mat = null;
            allMaterials.Remove(data);
        }

        var matInfo = BaseMaterialList.FirstOrDefault(x => x.description == data.id);
        if (matInfo != null)
            FreeReferencesBaseMaterial(matInfo, numMesh);

    }

    /// <summary>
    /// Maps a Material to its tracking entry before releasing. Untracked materials log a warning
    /// and are skipped.
    /// </summary>
    private void RemoveMat(Material toRemove, TransformLabel label = null, int numMesh = 1)
    {
        if (toRemove == null)
            return;

        VerbosePrint("RemoveMat " + toRemove.name);

        var data = FindMat(toRemove);
        if (data == null)
        {
            Debug.LogWarning("material " + toRemove.name + " not found");
            return;
        }

        ReleaseMat(data, label, numMesh);
    }

    public void AddReferencesBaseMaterial(BaseMaterialInfo matInfo, int num = 1)
    {
        matInfo.refCount += num;
    }

    public void AddReferencesBaseMaterial(int index, int num = 1)
    {
        // index must be valid. AddMat may pass -1 here after logging the failed lookup.
        AddReferencesBaseMaterial(BaseMaterialList[index], num);
    }

    /// <summary>
    /// Non-custom entries are only decremented. Custom entries that reach zero are clamped at zero
    /// and unloaded, and their mat is set to null, which AllCustomMaterialsOpener treats as needing
    /// a reload.
    /// </summary>
    public void FreeReferencesBaseMaterial(BaseMaterialInfo matInfo, int num = 1)
    {
        matInfo.refCount -= num;
        if (matInfo.customUserMat && matInfo.refCount <= 0)
        {
            if (matInfo.refCount < 0)
                {
                    Debug.LogError("negative refcount " + matInfo.refCount + ", material " + matInfo.description);
                    matInfo.refCount = 0;
                }
            if (matInfo.dorleniaMaterial != null)
            {
                matInfo.dorleniaMaterial.DestroyMaterial();
            }

            matInfo.dorleniaMaterial = null;
            matInfo.mat = null;
        }
    }

    #region Illuminazione materiali
    private void SetSelfIllum(MatData data, bool illumOn)
    {
        UpdateMaterialEmissive(data.mat, illumOn);
    }

    /// <summary>
    /// A null flag counts as on. Unreal-like materials get their HDR intensities from _AppData, or
    /// EMISSIVE_FACTOR when it is absent. Other materials emit color × EMISSIVE_FACTOR, so
    /// (0.2,0.4,0.6) gives (0.6,1.2,1.8).
    /// </summary>
    public static void UpdateMaterialEmissive(Material mat, bool? illumOn = null)
    {
        if (illumOn ?? true)
        {
            if (UnrealLikeMaterialUtility.IsUnrealLikeMaterial(mat))
            {
                if (mat.HasProperty("_AppData"))
                {
                    var appData = mat.GetVector("_AppData");

                    if(mat.HasProperty("_HdrIntensity"))
                        mat.SetFloat("_HdrIntensity", appData.x);

                    if (mat.HasProperty("_SecondaryHdrIntensity"))
                        mat.SetFloat("_SecondaryHdrIntensity", appData.y);
                }
                else
                {
                    if (mat.HasProperty("_HdrIntensity"))
                        mat.SetFloat("_HdrIntensity", EMISSIVE_FACTOR);

                    if (mat.HasProperty("_SecondaryHdrIntensity"))
                        mat.SetFloat("_SecondaryHdrIntensity", EMISSIVE_FACTOR);
                }

                mat.UpdateMaterialProperties();
            }
            else
            {
                mat.SetEmissive(mat.color * EMISSIVE_FACTOR);
            }
        }
        else
        {
            // Turning off zeroes the intensities but leaves _AppData unchanged, so turning on
            // again restores the stored values.
            if (UnrealLikeMaterialUtility.IsUnrealLikeMaterial(mat))
            {
                if (mat.HasProperty("_HdrIntensity"))
                    mat.SetFloat("_HdrIntensity", 0.0f);

                if (mat.HasProperty("_SecondaryHdrIntensity"))
                    mat.SetFloat("_SecondaryHdrIntensity", 0.0f);

                mat.UpdateMaterialProperties();
            }
            else
            {
                mat.DisableEmissive();
            }
        }
    }

    /// <summary>
    /// Applies only to in-use materials whose id matches an entry that is illuminabile or custom.
    /// </summary>
    public void SetSelfIllumMaterialStatus(bool status)
    {
        foreach(var data in allMaterials)
        {
            var matInfo = BaseMaterialList.FirstOrDefault(x => x.description == data.id);
            if(matInfo != null && (matInfo.illuminabile || matInfo.customUserMat))
            {
                SetSelfIllum(data, status);
            }
        }
    }
    #endregion

    /// <summary>
    /// Copies _HdrIntensity into _AppData.x and _SecondaryHdrIntensity into _AppData.y, each only
    /// when the shader has it. Without _AppData nothing changes.
    /// </summary>
    public static void UpdateAppDataInMaterialShader(Material mat)
    {
        if (mat.HasProperty("_AppData"))
        {
            var vec = mat.GetVector("_AppData");

            if(mat.HasProperty("_HdrIntensity"))
                vec.x = mat.GetFloat("_HdrIntensity");

            if (mat.HasProperty("_SecondaryHdrIntensity"))
                vec.y = mat.GetFloat("_SecondaryHdrIntensity");

            mat.SetVector("_AppData", vec);
        }
    }

    /// <summary>
    /// Prefers _AppData.x, then _HdrIntensity, and returns 0 when the shader has neither.
    /// </summary>
    public static float GetMainIntensity(Material mat)
    {
        if (mat.HasProperty("_AppData"))
        {
            var vec = mat.GetVector("_AppData");
            return vec.x;
        }
        else if (mat.HasProperty("_HdrIntensity"))
        {
            return mat.GetFloat("_HdrIntensity");
        }
        else
            return 0;
    }

    /// <summary>
    /// Same fallback order as GetMainIntensity, using the y component and the secondary property.
    /// </summary>
    public static float GetSecondaryIntensity(Material mat)
    {
        if (mat.HasProperty("_AppData"))
        {
            var vec = mat.GetVector("_AppData");
            return vec.y;
        }
        else if (mat.HasProperty("_SecondaryHdrIntensity"))
        {
            return mat.GetFloat("_SecondaryHdrIntensity");
        }
        return 0;
    }

    /// <summary>
    /// Has no effect on materials without _AppData. The live _HdrIntensity is not touched.
    /// </summary>
    public static void SetMainIntensityInAppData(Material mat, float intensity)
    {
        if (mat.HasProperty("_AppData"))
        {
            var vec = mat.GetVector("_AppData");
            vec.x = intensity;
            mat.SetVector("_AppData", vec);
        }
    }

    public static void SetSecondaryIntensityInAppData(Material mat, float intensity)
    {
        if (mat.HasProperty("_AppData"))
        {
            var vec = mat.GetVector("_AppData");
            vec.y = intensity;
            mat.SetVector("_AppData", vec);
        }
    }

    /// <summary>
    /// Logs each tracked material and the sum of all counts.
    /// </summary>
    public void DebugPrintStatus()
    {
        int sum = 0;
        Debug.Log("allMaterials list");
        foreach (var item in allMaterials)
        {
            sum += item.refCount;
            Debug.Log(item.id +" -- ref count="+item.refCount);
        }

        Debug.Log("allMaterials " + allMaterials.Count + " total references " + sum);
    }

    /// <summary>
    /// Adds a placeholder entry, not downloaded and with no material, for each remote material file
    /// missing from the catalogue. Category and display name are split from the cleaned name at
    /// categorySeparator, or else at the first "-". Example: "Wood-Oak" gives category "Wood" and
    /// display name "Oak"; a name with neither separator goes to CUSTOM_CAT.
    /// </summary>
    public void AddDownloadableMaterialsDescription(SerializableFileList fileList)
    {
        List<string> cats= new List<string>();
        foreach (var fileInDB in fileList.list)
        {
            // This extension check is case-sensitive, unlike the one in AllCustomMaterialsOpener.
            if (Path.GetExtension(fileInDB.name) != DorleniaMaterialFormat.extension)
                continue;

            string matDesc = Path.GetFileNameWithoutExtension(fileInDB.cleanName);
            if(FindManagedMatIndex(matDesc) == -1)
            { 
                var matInfo = new BaseMaterialInfo();
                matInfo.description = matDesc;
                int separatorLength = DorleniaMaterialFormat.categorySeparator.Length;
                int catEndIdx = matDesc.IndexOf(DorleniaMaterialFormat.categorySeparator, StringComparison.InvariantCulture);
                if (catEndIdx == -1)
                {
                    separatorLength = 1;
                    catEndIdx = matDesc.IndexOf("-", StringComparison.InvariantCulture);
                }

                matInfo.category = catEndIdx != -1 ? matDesc.Substring(0, catEndIdx) : CUSTOM_CAT;
                if(catEndIdx != -1)
                    matInfo.customDisplayName = matDesc.Substring(catEndIdx + separatorLength);
                cats.Add(matInfo.category);

                matInfo.customUserMat = true;
                matInfo.downloaded = false;
                // Files with a positive apiId are marked shared, which makes them non-deletable.
                matInfo.shared = fileInDB.apiId > 0;
                matInfo.fileSize = fileInDB.file_size;
                BaseMaterialList.Add(matInfo);
            }
        }
    }

    /// <summary>
    /// Descriptions that hold one extra reference from SaveTempRefVisibleMaterials.
    /// </summary>
    List<string> tempRefMaterials = new List<string>();

    /// <summary>
    /// Releases any earlier hold, then adds one reference to every in-use entry of the category. A
    /// custom entry in the category then cannot be unloaded while the hold lasts.
    /// </summary>
    public void SaveTempRefVisibleMaterials(string category)
    {
        FreeTempRefVisibleMaterials();

        foreach (var m in BaseMaterialList)
        {
            if (m.refCount > 0 && m.category == category)
            {
                tempRefMaterials.Add(m.description);
                AddReferencesBaseMaterial(m);
            }
        }
    }

    /// <summary>
    /// Releases only entries whose count is still positive. Entries missing from the catalogue are
    /// skipped, and the hold list is always emptied.
    /// </summary>
    public void FreeTempRefVisibleMaterials()
    {
        foreach (var materialId in tempRefMaterials)
        {
            var matInfo = BaseMaterialList.Find((x) => x.description == materialId);
            if (matInfo == null)
                continue;
            if (matInfo.refCount > 0)
                FreeReferencesBaseMaterial(matInfo);
            else
                Debug.LogWarning("FreeReferencesBaseMaterial(" + materialId + ") called for zero");
        }

        tempRefMaterials.Clear();
    }


    /// <summary>
    /// Rescans the custom folder and queues loaders only for the file named matToUpdate among known
    /// entries, plus any file the catalogue does not know yet. The extension check is
    /// case-sensitive.
    /// </summary>
    public class UpdateMatInManager : SerialCoroutine
    {
        string matToUpdate;
        string prevMatCategory;
        public UpdateMatInManager(string matToUpdate = null, string prevMatCategory = null)
        {
            this.matToUpdate = matToUpdate;
            this.prevMatCategory = prevMatCategory;
        }

        protected override void DelayedInit()
        {
            base.DelayedInit();
            if(verbose)
                Debug.Log("UpdateMatInManager(" + matToUpdate);

            string[] files = Directory.GetFiles(GenericSettings<Configuration>.instance.matCustomPath);

            foreach (var fb in files)
            {
                if(verbose)
                    Debug.Log("checking" + fb);

                string keyName = Path.GetFileNameWithoutExtension(fb);
                if (Path.GetExtension(fb) == DorleniaMaterialFormat.extension)
                {
                    var matInfo = ManagersHUB.instance.matMan.BaseMaterialList.FirstOrDefault(x => x.description == keyName);
                    if (matInfo != null)
                    {
                        if (verbose)
                            Debug.Log(fb + " found in BaseMaterialList, downloaded = " + matInfo.downloaded);
                        if (keyName == matToUpdate)
                        {
                            if (verbose)
                                Debug.Log(fb + " adding LoaderCustomMatInManager (check: " + keyName + " == " + matToUpdate);

                            AddChildCoroutine(ManagersHUB.instance.matMan.LoaderCustomMatInManager(fb, prevMatCategory));
                        }
                    }
                    else
                    {
                        if (verbose)
                            Debug.Log(fb + " not found in BaseMaterialList");

                        AddChildCoroutine(ManagersHUB.instance.matMan.LoaderCustomMatInManager(fb, prevMatCategory));
                    }
                }
            }
        }
    }
}
