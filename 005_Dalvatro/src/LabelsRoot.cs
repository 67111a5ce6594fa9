using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.ExtendGameObjects;

public class LabelsRoot : MonoBehaviour
{
    [field: HideInInspector] public string fastName { get; private set; }
    public TransformLabel[] labels { get; private set; }
    [SerializeField]
    [DisableInInspector]
    public long objId = 0;

    /// <summary>
    /// Indices follow GetComponentsInChildren order, which is depth-first with the root at 0, so a
    /// part's descendants occupy the contiguous range after it; TransformLabel.maxChildIndex
    /// depends on this.
    /// </summary>
    public void Init()
    {
        fastName = name;
        Transform[] allTransforms = GetComponentsInChildren<Transform>(true);
        labels = new TransformLabel[allTransforms.Length];
        for (int i = 0; i < allTransforms.Length; i++)
        {
            TransformLabel lbl = allTransforms[i].gameObject.AddComponentIfMissing<TransformLabel>();
            lbl.Init(i, this);
            labels[i] = lbl;
        }
    }

    /// <summary>
    /// Used to add a transform to LabelRoot.labels list when the LabelsRoot has been initialized but later on, for any reason, 
    /// new transfors are parented to the object. 
    /// We always add at the end without checking that we are adding the correct one. To avoid incocherence in the array.
    /// </summary>
    /// <param name="t"></param>
    public void AddTransformLabelAtEnd(Transform t)
    {
        
        Transform[] allTransforms = GetComponentsInChildren<Transform>(true);
        int oldCount = labels.Length;
        if (allTransforms.Length <= oldCount)
        {
            return;
        }
        TransformLabel lbl = t.gameObject.AddComponentIfMissing<TransformLabel>();
        lbl.Init(oldCount, this);
        labels = labels.Concat(new TransformLabel[] { lbl }).ToArray();
    }

    /// <summary>
    /// Used to remove the transform at end of LabelsRoot.labels array because the transform has been removed by the model object
    /// </summary>
    public void RemoveTransformLabelAtEnd()
    {
        Transform[] allTransforms = GetComponentsInChildren<Transform>(true);
        labels = labels.Take(allTransforms.Length).ToArray();
    }
}
