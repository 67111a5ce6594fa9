using UnityEngine;
using Dorlenia;

//nell'oggetto LabelsRoot (il vecchio nodeOffset) salviamo l'elenco di questa classe salvando in questa classe lo stato originario di un determinato GameObject (position, rotation, scale)

public class TransformLabel : MonoBehaviour
{
    [field: SerializeField]
    [field: DisableInInspector]
    public LabelsRoot modelRoot { get; private set; }

    [field: SerializeField]
    [field: DisableInInspector]
    public int transformIndex { get; private set; }

    [field: SerializeField]
    [field: DisableInInspector]
    public bool isSkinnedMesh { get; private set; }

    [field: HideInInspector] public GameObject fastGameObject { get; private set; }
    [field: HideInInspector] public string fastName { get; private set; }
    [field: HideInInspector] public Renderer rend { get; private set; }
    [field: SerializeField]
    [field: DisableInInspector]
    public int subMeshCount { get; private set; }
    /// <summary>
    /// Max index of a direct child/subchild in the model children array.
    /// </summary>
    [field: SerializeField]
    [field: DisableInInspector]
    public int maxChildIndex { get; private set; }

    [field: SerializeField]
    [field: DisableInInspector]
    [field: Header("Original status")]
    public Vector3 originalLocalPos { get; private set; }

    [field: SerializeField]
    [field: DisableInInspector]
    public Vector3 originalLocalRot { get; private set; }

    [field: SerializeField]
    [field: DisableInInspector]
    public Vector3 originalLocalScale { get; private set; }

    /// <summary>
    /// Records the original local transform and this part's index. Example: index 4 with three
    /// transforms under it (four including itself) gives maxChildIndex 7.
    /// </summary>
    public void Init(int index, LabelsRoot root)
    {
        this.transformIndex = index;
        this.originalLocalPos = this.transform.localPosition;
        this.originalLocalRot = this.transform.localEulerAngles;
        this.originalLocalScale = this.transform.localScale;
        this.modelRoot = root;
        this.isSkinnedMesh = GetComponent<SkinnedMeshRenderer>() != null;
        this.fastGameObject = gameObject;
        this.fastName = name;
        this.rend = GetComponent<Renderer>();
        // subMeshCount stays at its prior value when there is no renderer.
        if (this.rend != null) this.subMeshCount = this.rend.sharedMaterials.Length;

        Transform[] allTransforms = GetComponentsInChildren<Transform>(true);
        this.maxChildIndex = this.transformIndex + allTransforms.Length - 1;
    }

    /// <summary>
    /// Use to check if another part is inside the hierarchy of the current part.
    /// Checks only for the direct children/subchildren.
    /// </summary>
    /// <param name="otherMeshIndex"></param>
    /// <returns></returns>
    public bool IsChildOf(int otherMeshIndex)
    {
        return (otherMeshIndex > this.transformIndex
            && otherMeshIndex <= this.maxChildIndex);
    }

    /// <summary>
    /// Use to check if another part is inside the hierarchy of the current part.
    /// Checks only for the direct children/subchildren.
    /// </summary>
    /// <param name="otherLabel"></param>
    /// <returns></returns>
    public bool IsChildOf(TransformLabel otherLabel)
    {
        return (otherLabel.transformIndex > this.transformIndex
            && otherLabel.transformIndex <= this.maxChildIndex);
    }

    /// <summary>
    /// Use to check if the current part is a parent of the provided part.
    /// Checks only for the direct children/subchildren.
    /// </summary>
    /// <param name="otherLabel"></param>
    /// <returns></returns>
    public bool IsParentOf(TransformLabel otherLabel)
    {
        // IsChildOf checks whether the argument lies in the caller's range, which is the
        // parent test wanted here.
        return this.IsChildOf(otherLabel);
    }

    /// <summary>
    /// Out-of-range ids return null rather than throwing.
    /// </summary>
    public static TransformLabel FindObjectFromTransformId(LabelsRoot root, int transformId)
    {
        if (transformId < 0 || transformId >= root.labels.Length) return null;
        return root.labels[transformId];
    }

    public static TransformLabel FindObjectFromTransformId(GameObject objRoot, int transformId)
    {
        LabelsRoot root = objRoot.GetComponent<LabelsRoot>();
        if (root == null) return null;
        return FindObjectFromTransformId(root, transformId);
    }

    public static TransformLabel FindObjectFromTransformId(long objId, int transformId)
    {

        DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(objId);
        if (nave != null && nave.labelsRoot != null)
        {
            return FindObjectFromTransformId(nave.labelsRoot, transformId);
        }
        return null;
    }

    /// <summary>
    /// Returns the first part with that name; duplicate names are not distinguished.
    /// </summary>
    public static TransformLabel FindObjectFromMeshName(long objId, string meshName)
    {
        DatiNave nave = ManagersHUB.instance.modelsMan.FindNaveById(objId);
        if (nave != null && nave.labelsRoot != null)
        {
            foreach (TransformLabel label in nave.labelsRoot.labels)
            {
                if (label.fastName == meshName) return label;
            }
        }
        return null;
    }

    public bool meshIsLocked = true;
}
