/*
 * Tracks the material name and color of each part and submesh of each loaded model as
 * NetworkableMatData entries keyed by model id, transform index and submesh index, where submesh
 * -1 means the whole part. AddOrUpdate and CopyMaterialsAssignements edit the live list,
 * allMatStatus. LoadMaterialsAssignements applies it through the material manager and
 * ResetAllMaterialAssignements undoes it, and the list is saved to and loaded from one text file
 * per slide in the SyncAllMat delimited format. A separate initialMaterials list holds each
 * model's starting materials for lookup and is replaced one model at a time.
 */
using System.Collections.Generic;
using System.Linq;
using FrameS;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendColors;
using Dorlenia.ExtendGameObjects;

public class SharedMaterialStatus : MonoBehaviour
{
    /// <summary>
    /// One assignment: a model id, a transform index into the model's LabelsRoot labels, a submesh
    /// index (-1 for every submesh of the part), a material name and a color.
    /// </summary>
    public struct NetworkableMatData
    {
        public long idObj;
        public int idTransform;
        public string matName;
        public int sharedMatIdx;
        public Color col;
    }

    /// <summary>
    /// List of entries with a text round trip: serializza writes a "0" header and one record per
    /// entry, and deserializza parses that text back into entries.
    /// </summary>
    public class SyncAllMat : List<NetworkableMatData>
    {
        public const string DEL = "|-|";
        public const string DELFINALE = "|!|";
        public const string DELCOLORI = "|_|";

        public string getVersion(string ser)
        {
            // Returns the text before the first "|-|", which for serializza output is the "0"
            // header; a string with no delimiter makes IndexOf return -1 and Substring throw.
            string id = ser.Substring(0, ser.IndexOf(DEL, System.StringComparison.Ordinal));
            return id;
        }
        public bool checkVersion(string id, string id2)
        {
            print("ID " + id + " ID2 " + id2);
            // A null or empty value on either side counts as a mismatch and is checked before
            // getVersion runs on it.
            if (id == null || id.Length == 0) return false;

            id = getVersion(id);

            if (id2 == null || id2.Length == 0) return false;
            id2 = getVersion(id2);

            return id == id2;
        }
        public string serializza()
        {
            // Example: an entry with idObj 12, idTransform 3, color a=1 r=0.5 g=0.5 b=0.5, submesh
            // 0 and name Steel gives "0|-|0|-|0|-|12|-|3|-|1|_|0.5|_|0.5|_|0.5|-|0|-|Steel|!|".
            string ser = "0" + DEL;
            foreach (var output in this)
            {
                // deserializza reads past the two leading "0" fields by position, and the color is
                // written in the order a, r, g, b.
                ser += "0" + DEL + "0" + DEL + output.idObj + DEL + output.idTransform + DEL +
                    output.col.a + DELCOLORI + output.col.r + DELCOLORI + output.col.g + DELCOLORI + output.col.b + DEL + output.sharedMatIdx + DEL +
                    output.matName + DELFINALE;
            }
            return ser;
        }

        public void deserializza(string ser)
        {
            Clear();
            // Clearing first means null or empty input leaves an empty list instead of stale
            // entries.
            if (ser == null || ser.Length == 0) return;
            // Drops the header up to and including the first delimiter, leaving only records split
            // by "|!|".
            ser = ser.Substring(ser.IndexOf(DEL) + DEL.Length);
            string[] output = ser.Split(new string[] { DELFINALE }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string o in output)
            {
                // RemoveEmptyEntries removes an empty name field, so such a record has only six
                // fields; the length check below then leaves matName null.
                string[] data = o.Split(new string[] { DEL }, System.StringSplitOptions.RemoveEmptyEntries);
                NetworkableMatData app = new NetworkableMatData();
                // A failed TryParse stores zero in the field instead of throwing.
                long.TryParse(data[2], out app.idObj);
                int.TryParse(data[3], out app.idTransform);
                string[] colori = data[4].Split(new string[] { DELCOLORI }, System.StringSplitOptions.RemoveEmptyEntries);
                Color col = new Color();
                float.TryParse(colori[0], out col.a);
                float.TryParse(colori[1], out col.r);
                float.TryParse(colori[2], out col.g);
                float.TryParse(colori[3], out col.b);
                app.col = col;
                if (!int.TryParse(data[5], out app.sharedMatIdx))
                    app.sharedMatIdx = 0;
                if (data.Length >= 7) app.matName = data[6];
                Add(app);
            }
        }
    }
    public SyncAllMat allMatStatus = new SyncAllMat();
    /// <summary>
    /// Starting materials per model, filled by SaveInitialMaterialsForModel and read by the
    /// GetInitial methods; it is separate from the live status.
    /// </summary>
    private SyncAllMat initialMaterials = new SyncAllMat();

    public void SaveLocalStatus()
    {
        // The file path is materialsFilePArt plus the current slide plus ".txt", the same pattern
        // that LoadLocalStatus and ModelHasMaterials read.
        LazyCreateSingleton<ConfigurationManager>.instance.configuration.SaveLocalStatus(Dorlenia.GenericSettings<Configuration>.instance.materialsFilePArt + ManagersHUB.instance.mngSlides.actualSlide + ".txt", allMatStatus.serializza(), true, true);
    }
    public void resetAllMat()
    {
        // Only restores the models through the material manager; allMatStatus keeps its entries.
        ResetAllMaterialAssignements();
    }

    public void LoadLocalStatus(int slide)
    {
        string allmat= LazyCreateSingleton<ConfigurationManager>.instance.configuration.GetFileContent(Dorlenia.GenericSettings<Configuration>.instance.materialsFilePArt + slide + ".txt");
        // Replaces the whole live list; applying it to models is done by
        // LoadMaterialsAssignements.
        allMatStatus.deserializza(allmat);
    }

    public void AddOrUpdate(NetworkableMatData data)
    {
        // remove previous binding to reassign new material
        DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(data.idObj);
        // For an unknown or destroyed model, the entry is dropped with an error and the list stays
        // unchanged.
        if (nave == null || nave.gameObject == null)
        {
            Debug.LogError("invalid idObj " + data.idObj);
            return;
        }
        // GetComponentsInChildren includes the part itself, so a Length above 1 means the part has
        // labeled descendants.
        TransformLabel[] tLabels = TransformLabel.FindObjectFromTransformId(nave.labelsRoot, data.idTransform).GetComponentsInChildren<TransformLabel>(true);
        foreach (TransformLabel tLabel in tLabels)
        {
            // Example: for leaf part 5 with submesh 2, only the entry for part 5 submesh 2 is
            // removed and its other submeshes stay. With -1, or when part 5 has labeled children,
            // every entry on part 5 and on each descendant is removed.
            if (data.sharedMatIdx == -1 || tLabels.Length > 1)
                allMatStatus.RemoveAll((x) => { return x.idObj == data.idObj && x.idTransform == tLabel.transformIndex; });
            else
                allMatStatus.RemoveAll((x) => { return x.idObj == data.idObj && x.idTransform == tLabel.transformIndex && x.sharedMatIdx == data.sharedMatIdx; });
        }
        
        allMatStatus.Add(data);
    }

    //se il modello ha materiali assegnati => restituisce true
    public bool ModelHasMaterials(long objId)
    {
        SyncAllMat app = new SyncAllMat();
        // Reads the saved file for the current slide, not allMatStatus, so edits not yet saved are
        // not seen here.
        string file = LazyCreateSingleton<ConfigurationManager>.instance.configuration.GetFileContent(Dorlenia.GenericSettings<Configuration>.instance.materialsFilePArt + ManagersHUB.instance.mngSlides.actualSlide + ".txt");
        app.deserializza(file);
        Debug.Log("ModelHasMaterials " + objId + " mat= " + file);
        Debug.Log("Default Mat name " + ManagersHUB.instance.matMan.defaultMaterial.name + " col= " + ManagersHUB.instance.matMan.defaultMaterial.color);
        foreach (NetworkableMatData matData in app.FindAll(m => m.idObj == objId))
        {
            Debug.Log("matData.name " + matData.matName + " col= " + matData.col);
            // The model counts as having materials as soon as one of its entries differs from the
            // default material in name or in color by ApproximatelyRGB; a model with no entries
            // gives false.
            if (matData.matName != ManagersHUB.instance.matMan.defaultMaterial.name ||
                !(matData.col.ApproximatelyRGB(ManagersHUB.instance.matMan.defaultMaterial.color)))
            {
                Debug.Log("ModelHasMaterials " + objId + " result true");
                return true;
            }
        }
        Debug.Log("ModelHasMaterials " + objId + " result false");
        return false;
    }

    // return false if no initial material has been found
    // @param submeshId: use -1 to search for an initial material assigned to the full model object and not al specific submesh
    public bool GetInitialMaterialOnMesh(long objId, int meshId, int submeshId, out string matName, out Color color)
    {
        matName = null;
        color = Color.white;
        // An entry with submesh -1 covers every submesh of the part. With no match, FirstOrDefault
        // on this struct list returns a default entry whose matName is null, and the check below
        // turns that into false.
        var data = initialMaterials.FirstOrDefault(x => x.idObj == objId && x.idTransform == meshId && (x.sharedMatIdx == submeshId || x.sharedMatIdx == -1));
        if (string.IsNullOrWhiteSpace(data.matName))
        {
            return false;
        }
        matName = data.matName;
        color = data.col;
        return true;
    }

    // Collects the names of the initial materials of a model
    public List<string> GetAllInitialMaterialsOnModel(long objId)
    {
        // Names are made distinct across all parts, so a material used on several parts is listed
        // once.
        return initialMaterials.Where(x => x.idObj == objId)
            .Select(x => x.matName)
            .Distinct().ToList();
    }

    // loadModels save initial materials
    public void SaveInitialMaterialsForModel(long objId, bool dynamicLoad, SyncAllMat modelMatList)
    {
        // Clears this model's old entries before adding, so saving the same model twice does not
        // duplicate them.
        RemoveModelInitialMaterials(objId);
        initialMaterials.AddRange(modelMatList);
    }

    // called to remove initial material status of a model
    public void RemoveModelInitialMaterials(long objId)
    {
        initialMaterials.RemoveAll(item => item.idObj == objId);
    }
    

    public string GetInitialMaterials()
    {
        return initialMaterials.serializza();
    }

    public void ResetAllMaterialAssignements()
    {
        // Entries of models that are not loaded are skipped.
        foreach (NetworkableMatData output in allMatStatus)
        {
            DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(output.idObj);
            if (nave != null && nave.gameObject != null)
            {
                LabelsRoot root = nave.gameObject.GetComponent<LabelsRoot>();
                ManagersHUB.instance.matMan.ResetMat(output, root);
            }
        }
    }

    //Applica tutti i materiali al singolo oggetto. Nel caso il mat non ci fosse solleva warning ed effettua il fix del problema
    public void LoadMaterialsAssignements()
    {
        // First pass: applies every stored entry to its model.
        foreach (NetworkableMatData output in allMatStatus)
        {
            DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(output.idObj);
            if (nave != null && nave.gameObject != null)
            {
                LabelsRoot root = nave.gameObject.GetComponent<LabelsRoot>();
                ManagersHUB.instance.matMan.AssignMatFromRemote(output, root);
            }
        }
        // Records whether any default entry was added, so the file is rewritten only when
        // something changed.
        bool mod = false;
        foreach (DatiNave nave in ManagersHUB.instance.modelsMan.naveAttiva)
        {
            LabelsRoot root = nave.gameObject.GetComponent<LabelsRoot>();
            var customDataSet = nave.gameObject.GetComponentsInChildren<DefaultCustomMaterialsData>();
            foreach (DefaultCustomMaterialsData datas in customDataSet)
            {
                TransformLabel label = datas.GetComponent<TransformLabel>();
                // Parts without a Renderer are skipped, and each element of datas is used as the
                // default for the submesh with the same index.
                if (label.rend != null)
                {
                    for (int submeshIndex = 0; submeshIndex < datas.datas.Length; ++submeshIndex)
                    {
                        DefaultCustomMaterialData dat = datas.datas[submeshIndex];
                        // An entry covers this submesh when it targets the same part and either
                        // this submesh or -1.
                        bool isPresent = allMatStatus.Exists((x) => { return x.idObj == nave.positionIndex && x.idTransform == label.transformIndex && (x.sharedMatIdx == submeshIndex || x.sharedMatIdx == -1); });
                        if (!isPresent)
                        {
                            // GetComponentsInParent returns the part itself and its ancestors, so
                            // an entry on an ancestor part with a matching submesh also covers
                            // this part.
                            TransformLabel[] parents = label.GetComponentsInParent<TransformLabel>(true);
                            for (int i = 0; i < parents.Length; i++)
                            {
                                TransformLabel tl = parents[i];
                                isPresent = allMatStatus.Exists((x) => { return x.idObj == nave.positionIndex && x.idTransform == tl.transformIndex && (x.sharedMatIdx == submeshIndex || x.sharedMatIdx == -1); });
                                if (isPresent) break;
                            }
                        }
                        if (!isPresent)
                        {
                            // Uses matMan.defaultMatId when the default data names no material.
                            string materialName = string.IsNullOrEmpty(dat.materialName) ? ManagersHUB.instance.matMan.defaultMatId : dat.materialName;
                            Debug.LogWarning("missing found: " + nave.positionIndex + ", " + label.transformIndex + ", " + submeshIndex + ", " + materialName);
                            mod = true;
                            NetworkableMatData nmData = new NetworkableMatData()
                            {
                                idObj = nave.positionIndex,
                                idTransform = label.transformIndex,
                                sharedMatIdx = submeshIndex,
                                matName = materialName,
                                col = dat.baseColor
                            };
                            // The entry is applied right away and added to the list, so later
                            // checks in this same loop see it.
                            ManagersHUB.instance.matMan.AssignMatFromRemote(nmData, root);
                            allMatStatus.Add(nmData);
                        }
                    }
                }
            }
        }
        // Saves only if defaults were added; the list loaded from file is otherwise not rewritten.
        if (mod) SaveLocalStatus();
    }

    public void CopyMaterialsAssignements(long modelIdToBeCloned, long clonedModelId)
    {
        // Copies are gathered first because AddOrUpdate edits allMatStatus, and changing a List<T>
        // while a foreach enumerates it throws InvalidOperationException.
        List<NetworkableMatData> duplicated = new List<NetworkableMatData>();
        foreach (NetworkableMatData output in allMatStatus)
        {
            if (output.idObj == modelIdToBeCloned)
            {
                // When the clone is not loaded, nothing is copied, but the status is still saved
                // below.
                DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(clonedModelId);
                if (nave != null && nave.gameObject != null)
                {
                    LabelsRoot root = nave.gameObject.GetComponent<LabelsRoot>();
                    NetworkableMatData nmData = new NetworkableMatData() { idObj = clonedModelId, idTransform = output.idTransform, matName = output.matName, sharedMatIdx = output.sharedMatIdx, col = output.col };
                    duplicated.Add(nmData);
                    ManagersHUB.instance.matMan.AssignMatFromRemote(nmData, root);
                }
            }
        }
        foreach (NetworkableMatData nmData in duplicated)
        {
            // AddOrUpdate removes the clone's older entries that this copy replaces, using the
            // same whole-part or per-submesh rule.
            AddOrUpdate(nmData);
        }
        SaveLocalStatus();
    }
}
