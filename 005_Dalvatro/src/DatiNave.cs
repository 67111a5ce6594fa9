/*
 * Per-model record kept in ModelsManager's list, holding the model's id, root object, LabelsRoot,
 * animation player and rotation settings. It also holds TransformData snapshots of local
 * transforms, which ResetAllMeshesTransform writes back.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorlenia.Lib3D;

public class DatiNave
{
    [System.Serializable]
    public class TransformData
    {
        public bool isRooot = false;
        public Transform objTransform;
        public Vector3 originalLocalPos;
        public Vector3 originalLocalRot;
        public Vector3 originalLocalScale;

        public TransformData(Transform objTransform)
        {
            // Marks a snapshot taken on the object that carries LabelsRoot, so Apply can skip the
            // model root when asked.
            this.isRooot = objTransform != null && objTransform.GetComponent<LabelsRoot>() != null;
            this.objTransform = objTransform;
            this.originalLocalPos = objTransform.localPosition;
            this.originalLocalRot = objTransform.localEulerAngles;
            this.originalLocalScale = objTransform.localScale;
        }

        public void Apply(bool excludeRoot)
        {
            // With excludeRoot set, the root keeps its current transform, and a destroyed object
            // (Unity null) is skipped rather than written to.
            if (excludeRoot && this.isRooot) return;
            if (objTransform != null)
            {
                this.objTransform.localPosition = this.originalLocalPos;
                this.objTransform.localEulerAngles = this.originalLocalRot;
                this.objTransform.localScale = this.originalLocalScale;
            }
        }
    }


    public List<TransformData> modelTransformData = new List<TransformData>();
    public bool modelLocked = true;
    /// <summary>
    /// FindNaveById matches against this value, and material entries store it as idObj.
    /// </summary>
    public long positionIndex; //id naVe
    public GameObject gameObject; //model
    public void ResetAllMeshesTransform(bool excludeRoot = true)
    {
        foreach (TransformData o in modelTransformData)
        {
            o.Apply(excludeRoot);
        }
    }
    public Vector3 boundingCenterOffset;
    public Vector3 baseWorldPosition;
    public Transform[] modelTransformList;
    public LabelsRoot labelsRoot;
    public bool rotationActive = false;
    public float velocityRotation = 0;
    public BaseAnimationPlayer animPlayer;
    public bool is3dText = false;
}
