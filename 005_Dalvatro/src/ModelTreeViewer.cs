using UnityEngine;
using TMPro;
using Dalvatro;
using System;
using System.Collections.Generic;
using LitJson;
using Dorlenia;
using Dorlenia.Lib3D;

/// <summary>
/// Saved state of one transform in a model hierarchy; its index in the array is its position in the
/// model's transform list.
/// </summary>
[Serializable]
public class ModelTreeElement
{
    public int numId;
    public bool disabled;
    public bool doubleFace;
    public bool teleportArea;
    public bool locked;
    [Obsolete]
    internal int newGroupId;
    public Vector3 pos, rot, scl;

    /// <summary>
    /// Written to JSON with the element, so a saved position, rotation and scale are applied when
    /// it is read back.
    /// </summary>
    public bool modified;
}

/// <summary>
/// Root of the saved state, keyed by model id as a string, with one array per model.
/// </summary>
public class ModelTreeElementContainer
{
    public int version;
    public Dictionary<string, ModelTreeElement[]> treeDict;
}

public class ModelTreeViewer : MonoBehaviour
{
    public string modelTreeStatus;
    public GameObject confirmDeletePanelModelTreeVR;
    public GameObject selectedModel { get; private set; }
    public int selectedSubMeshIndex { get; private set; }
    public GameObject selectedSharedPanel { get; private set; }

    public GameObject waitAddModel;

    public TextMeshProUGUI doubleFaceBtnText;
    public TextMeshProUGUI teleportAreaBtnText;

    // Start is called before the first frame update
    void Start()
    {
        //removed plus sign from float exporter
        JsonMapper.RegisterExporter<float>((obj, writer) => writer.Write(Convert.ToDouble(obj)));
        JsonMapper.RegisterImporter<double, float>(input => Convert.ToSingle(input));
        // Vectors are written as their x, y and z alone: their other properties (normalized) are vectors again.
        JsonMapper.RegisterExporter<Vector3>((v, writer) =>
        {
            writer.WriteObjectStart();
            writer.WritePropertyName("x"); writer.Write(Convert.ToDouble(v.x));
            writer.WritePropertyName("y"); writer.Write(Convert.ToDouble(v.y));
            writer.WritePropertyName("z"); writer.Write(Convert.ToDouble(v.z));
            writer.WriteObjectEnd();
        });
    }

    GameObject GetElemParent(GameObject elem)
    {
        return elem.transform.parent.gameObject;
    }

    void AddModelToDict(ModelTreeElementContainer mc, long modelKey, string modelName, Transform[] t)
    {
        // Takes a snapshot of every transform's active flag, double face, lock and local position,
        // rotation and scale.
        ModelTreeElement[] tempElemList = new ModelTreeElement[t.Length];
        for (int i = 0; i < t.Length; i++)
        {
            ModelTreeElement temp = new ModelTreeElement();
            temp.numId = i;
            temp.disabled = !t[i].gameObject.activeSelf;
            DoubleFaceMesh doubleFace = t[i].gameObject.GetComponent<DoubleFaceMesh>();
            if (doubleFace != null)
            {
                temp.doubleFace = doubleFace.isDoubleFace;
            }
            else
            {
                temp.doubleFace = false;
            }

            TransformLabel transLabeled = t[i].GetComponent<TransformLabel>();
            if (transLabeled != null)
            {
                temp.locked = transLabeled.meshIsLocked;
            }

            temp.pos = t[i].localPosition;
            temp.rot = t[i].localEulerAngles;
            // teleportArea is never set here, so it is always saved as false.
            temp.scl = t[i].localScale;

            temp.modified = true;

            tempElemList[i] = temp;
        }

        string modelKeyToAdd = modelKey.ToString();
        // Dictionary.Add throws on an existing key, so callers remove the old entry first.
        mc.treeDict.Add(modelKeyToAdd, tempElemList);
    }

    public string GetCurrModelTreeSerialized()
    {
        return modelTreeStatus;
    }

    public void LoadStatusFile(int slide)
    {
        // The file name is the configured prefix, then the slide number, then ".txt"; slide 3
        // gives prefix + "3.txt".
        modelTreeStatus = LazyCreateSingleton<ConfigurationManager>.instance.configuration.GetFileContent(GenericSettings<Configuration>.instance.modelTreeFilePart + slide + ".txt");
    }

    public void ResetModelActiveAndLock()
    {
        List<DatiNave> lista = ManagersHUB.instance.modelsMan.naveAttiva;
        foreach (DatiNave d in lista)
        {
            d.gameObject.SetActive(false);
            d.modelLocked = true;

        }
    }

    public void ResetAllModelTree()
    {
        List<DatiNave> lista = ManagersHUB.instance.modelsMan.naveAttiva;
        foreach (DatiNave d in lista)
        {
            Transform[] childsOfModels = d.modelTransformList;
            foreach (Transform child in childsOfModels)
                child.gameObject.SetActive(true);

            d.gameObject.transform.position = d.baseWorldPosition;
        }
    }

    public void DeserializeTreeComplete()
    {
        LoadStatusFile(ManagersHUB.instance.mngSlides.actualSlide);

        // The order matters: every part is first reactivated and returned to base position, then
        // all models are hidden and locked, before the saved state is applied.
        ResetAllModelTree();
        ResetModelActiveAndLock();

        if (!String.IsNullOrEmpty(modelTreeStatus))
        {
            ModelTreeElementContainer mtc = JsonMapper.ToObject<ModelTreeElementContainer>(modelTreeStatus);

            foreach (KeyValuePair<string, ModelTreeElement[]> entry in mtc.treeDict)
            {
                // A key may be "id|name"; only the id part is used, and a non-numeric id throws.
                string[] idAndName = entry.Key.Split('|');
                long saveId = long.Parse(idAndName[0]);

                DatiNave tempNave = ManagersHUB.instance.modelsMan.FindNaveById(saveId);

                if (tempNave == null)
                    continue;

                GameObject root = tempNave.gameObject;
                Transform[] modelElements = root.GetComponentsInChildren<Transform>(true);

                // Applies only as many entries as both the saved array and the current hierarchy
                // hold; for 10 saved and 8 found, 8 are applied.
                int minChilds = Mathf.Min(entry.Value.Length, modelElements.Length);

                for (int i = 0; i < minChilds; i++)
                {
                    if (entry.Value[i].modified)
                    {
                        ChangePosRotScale(saveId, i, entry.Value[i].pos, entry.Value[i].rot, entry.Value[i].scl, false);
                    }
                    ChangeDoubleFaceAndWalkableOnMesh(saveId, i, entry.Value[i].doubleFace, entry.Value[i].teleportArea, false);
                    ApplyUpdateOnTree(saveId, i, !entry.Value[i].disabled, false);
                }
                // Rewrites this model's entry from the live transforms, so modelTreeStatus
                // reflects the scene after applying.
                UpdateTreeDictionary(saveId, tempNave, modelElements);
            }
        }
        else // BALLISTIA-1421 quick fix
        {
            // With no saved state, builds one from the current scene for every active model.
            ApplyUpdateOnTreeAll();
        }
    }

    public void SetDoubleFaceFromTree(int slideNumber)
    {
        LoadStatusFile(slideNumber);

        if (!String.IsNullOrEmpty(modelTreeStatus))
        {

            foreach (KeyValuePair<string, ModelTreeElement[]> entry in JsonMapper.ToObject<ModelTreeElementContainer>(modelTreeStatus).treeDict)
            {
                string[] idAndName = entry.Key.Split('|');
                long saveId = long.Parse(idAndName[0]);

                DatiNave tempNave = ManagersHUB.instance.modelsMan.FindNaveById(saveId);
                if (tempNave == null)
                    continue;

                GameObject root = tempNave.gameObject;
                Transform[] modelElements = root.GetComponentsInChildren<Transform>(true);

                int minChilds = Mathf.Min(entry.Value.Length, modelElements.Length);

                for (int i = 0; i < minChilds; i++)
                {
                    ModelTreeElement entryValueI = entry.Value[i];
                    // Only 3D text models get their transforms and active flag restored here;
                    // every model gets double face.
                    if (tempNave.is3dText)
                    {
                        modelElements[i].localPosition = entryValueI.pos;
                        modelElements[i].localEulerAngles = entryValueI.rot;
                        modelElements[i].localScale = entryValueI.scl;

                        modelElements[i].gameObject.SetActive(!entryValueI.disabled);
                    }

                    foreach (DoubleFaceMesh dFM in modelElements[i].GetComponentsInChildren<DoubleFaceMesh>(true))
                    {
                        dFM.SetDoubleFace(entryValueI.doubleFace, true);
                    }
                }
            }
        }
    }

    public void ChangePosRotScale(long rootModel, int meshIndex, Vector3 locPos, Vector3 locRot, Vector3 locScale, bool toUpdateTree = true, bool setRootPos = true)
    {
        DatiNave temp = ManagersHUB.instance.modelsMan.FindNaveById(rootModel);

        if (temp == null)
            return;

        Transform[] childNav = GetModelChildTransforms(rootModel);
        // If setRootPos is false and the index points at the root itself, its position is left
        // alone.
        if (setRootPos || childNav[meshIndex] != temp.gameObject.transform)
            childNav[meshIndex].localPosition = locPos;

        childNav[meshIndex].localEulerAngles = locRot;

        // A zero scale is taken as no scale and leaves the current one.
        if (locScale != Vector3.zero)
            childNav[meshIndex].localScale = locScale;
    }

    public void ChangeDoubleFaceAndWalkableOnMesh(long rootModel, int meshIndex, Boolean doubleFace, Boolean walkable, bool toUpdateTree)
    {
        DatiNave temp = ManagersHUB.instance.modelsMan.FindNaveById(rootModel);

        if (temp == null)
            return;


        // Applies to the element and all its descendants, including inactive ones.
        foreach (DoubleFaceMesh dFM in GetModelChildTransforms(rootModel)[meshIndex].GetComponentsInChildren<DoubleFaceMesh>(true))
        {
            dFM.SetDoubleFace(doubleFace, true);
        }
    }


    public static void SetDoubleFaceOnMesh(GameObject obj, bool doubleFace)
    {
        DoubleFaceMesh dfm = obj.GetComponent<DoubleFaceMesh>();
        if (dfm != null)
            dfm.SetDoubleFace(doubleFace, true);
    }

    public int GetSingleMeshIndexFromRoot(GameObject singleMeshGO, long rootModelIndex)
    {
        // Reads the index from the TransformLabel; rootModelIndex is not used, and a missing label
        // throws.
        return singleMeshGO.GetComponent<TransformLabel>().transformIndex;
    }

    public Transform[] GetModelChildTransforms(long rootModel)
    {
        DatiNave temp = ManagersHUB.instance.modelsMan.FindNaveById(rootModel);
        // Returns null access if the id is unknown; callers check for the model before calling
        // this.
        return temp.modelTransformList;
    }

    public void ApplyUpdateOnTree(long rootModel, int elementIndex, Boolean isActive, bool toUpdateTree = true)
    {
        DatiNave temp = ManagersHUB.instance.modelsMan.FindNaveById(rootModel);
        if (temp == null)
        {
            return;
        }
        // No bounds check; the index must lie inside this model's transform list.
        temp.modelTransformList[elementIndex].gameObject.SetActive(isActive);
    }

    public void ApplyUpdateOnTreeAll(bool serializeNeeded = true)
    {
        List<DatiNave> naveAttiva = ManagersHUB.instance.modelsMan.naveAttiva;

        foreach (DatiNave nav in naveAttiva)
        {
            long navUID = nav.positionIndex;
            ModelTreeElementContainer mtc;
            if (!String.IsNullOrEmpty(modelTreeStatus))
            {
                // The whole status is parsed and serialized again for each model, so each pass
                // builds on the string from the last.
                mtc = JsonMapper.ToObject<ModelTreeElementContainer>(modelTreeStatus);
                string keyName = navUID.ToString();
                if (mtc.treeDict != null && mtc.treeDict.ContainsKey(keyName))
                {
                    mtc.treeDict.Remove(keyName);
                }

                AddModelToDict(mtc, navUID, nav.gameObject.name, nav.modelTransformList);
            }
            else
            {
                mtc = new ModelTreeElementContainer();
                mtc.version = 0;
                mtc.treeDict = new Dictionary<string, ModelTreeElement[]>();
                AddModelToDict(mtc, navUID, nav.gameObject.name, nav.modelTransformList);
            }
            // Keys use positionIndex, and the same ids are matched by FindNaveById when the state
            // is restored.
            modelTreeStatus = JsonMapper.ToJson(mtc);
        }
    }

    public void UpdateTreeDictionary(long rootModel, DatiNave model, Transform[] t)
    {

        ModelTreeElementContainer mtc;
        if (!String.IsNullOrEmpty(modelTreeStatus))
        {
            // Parsing fails if treeDict is missing from the JSON, since AddModelToDict adds to it
            // with no null check.
            mtc = JsonMapper.ToObject<ModelTreeElementContainer>(modelTreeStatus);
            string keyName = rootModel.ToString();
            if (mtc.treeDict != null && mtc.treeDict.ContainsKey(keyName))
            {
                mtc.treeDict.Remove(keyName);
            }
            AddModelToDict(mtc, rootModel, model.gameObject.name, t);
        }
        else
        {
            mtc = new ModelTreeElementContainer();
            mtc.version = 0;
            mtc.treeDict = new Dictionary<string, ModelTreeElement[]>();
            AddModelToDict(mtc, rootModel, model.gameObject.name, t);
        }
        modelTreeStatus = JsonMapper.ToJson(mtc);
    }



}
