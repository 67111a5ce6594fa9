/*
 * Turns a provided GameObject into a registered, positioned model by queueing a fixed series of
 * child steps in DelayedInit. The steps share state through fields. InitObject sets obj and
 * objRoot, PrepareMaterialAndBounds creates dati, and SetTransformData fills dati and adds it to
 * the models manager, so the order in which they are added must be kept. The object is hidden from
 * InitObject until PrepareSingleMesh shows it again. When profiling is on, elapsed time is printed
 * after each step.
 */
using UnityEngine;
using System.Linq;
using Dorlenia;
using Dorlenia.Lib3D;
using Dorlenia.ExtendGameObjects;

namespace FrameS
{
    /// <summary>
    /// Prepares a model object: labels, colliders, animator, materials, bounds and transform data
    /// </summary>
    public class PrepareModelCoroutine : SerialCoroutine
    {
        /// <summary>
        /// InitObject reads the provider again, so its content must still be present when the steps
        /// run.
        /// </summary>
        private ContentProvider<GameObject> objProvider;
        /// <summary>
        /// Becomes the model's objId and its positionIndex, and is the key for its scene config
        /// entry.
        /// </summary>
        private long id;
        /// <summary>
        /// When true, the provided object itself is prepared; otherwise a copy is instantiated and
        /// given the source's name.
        /// </summary>
        private bool alreadyInstanced;
        private bool dynamicModel;
        private bool is3dText;
        private bool enableProfiling;
        private readonly bool refreshProbes;
        private GameObject obj;
        private LabelsRoot objRoot;
        private DatiNave dati;

        public PrepareModelCoroutine(ContentProvider<GameObject> objProvider, long id, bool alreadyInstanced = false, bool dynamicModel = false, bool is3dText = false, bool enableProfiling = false, bool refreshProbes = true)
        {
            this.objProvider = objProvider;
            this.id = id;
            this.alreadyInstanced = alreadyInstanced;
            this.dynamicModel = dynamicModel;
            this.is3dText = is3dText;
            this.enableProfiling = enableProfiling;
            this.refreshProbes = refreshProbes;
        }

        protected override void DelayedInit()
        {
            if (enableProfiling) SimpleProfiler.BeginElapsed("PrepareModel");

            base.DelayedInit();

            // A null provider or content leaves no steps queued, so nothing is created or
            // registered.
            if (objProvider == null || objProvider.GetContent() == null)
            {
                return;
            }

            AddChildCoroutine(new DelegateCoroutine(InitObject));
            AddChildCoroutine(new DelegateCoroutine(AddColliders));
            AddChildCoroutine(new DelegateCoroutine(PrepareAnimator));
            AddChildCoroutine(new DelegateCoroutine(SetDoubleFaceObject));
            AddChildCoroutine(new DelegateCoroutine(PrepareMaterialAndBounds));
            AddChildCoroutine(new DelegateCoroutine(SetTransformData));
            // The root is passed through a delegate because objRoot is only assigned once
            // InitObject runs, after this call.
            BaseCoroutine coro = new PrepareMatListCoroutine(new DelegateContentProvider<LabelsRoot>(GetCurrentLabelsRoot), dynamicModel);
            coro.weight = 3;
            if (enableProfiling) coro.endEvent += () =>
            {
                SimpleProfiler.PrintElapsed("PrepareModel", "PrepareMatList");
            };

            AddChildCoroutine(coro);
            AddChildCoroutine(new DelegateCoroutine(PrepareSingleMesh));

        }


        private GameObject GetCurrentObject()
        {
            return obj;
        }

        private LabelsRoot GetCurrentLabelsRoot()
        {
            return objRoot;
        }

        private void InitObject()
        {
            if (alreadyInstanced)
                obj = objProvider.GetContent();
            else
            {
                obj = GameObject.Instantiate(objProvider.GetContent());
                obj.name = objProvider.GetContent().name;
            }
            // Hiding the object before activating it keeps the model out of view while the later
            // steps change it.
            obj.RecursiveHide(true);
            obj.SetActive(true);

            objRoot = AssignLabels.AssignGroupedLabels(obj);
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "InitObject");
        }

        private void AddColliders()
        {
            PrepareObjectUtility.AddColliders(obj);
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "AddColliders");
        }

        private void PrepareAnimator()
        {
            PrepareObjectUtility.PrepareAnimator(obj);
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "PrepareAnimator");
        }

        private void SetDoubleFaceObject()
        {
            obj.AddComponentIfMissing<DoubleFaceObject>();
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "DoubleFaceObject");
        }

        private void PrepareMaterialAndBounds()
        {
            LoadAssetsManager.PrepareDefaultCustomMaterialsData(obj);
            obj.RecursiveSetMaterial(null, true);
            objRoot.objId = id;
            // The container is optional; without it the object keeps its current parent.
            if (SingleAccessPoint<LoadAssetsManager>.instance.modelContainer)
                obj.transform.SetParent(SingleAccessPoint<LoadAssetsManager>.instance.modelContainer);

            obj.transform.localPosition = Vector3.zero;
            obj.RecursiveSetLayer("ProcedureModel");
            // Bounds are measured with the object at local zero. The offset then moves the bounds
            // centre onto the origin horizontally and the bottom onto it vertically. For example,
            // centre (1, 2, 0) with extents.y 3 gives offset (-1, 1, 0), which lifts the bottom
            // from -1 to 0.
            var bound = obj.CalculateBounds(true);
            var boundingCenterOffset = -bound.center;
            boundingCenterOffset.y += bound.extents.y;

            obj.transform.localPosition = boundingCenterOffset;

            if (verbose)
                Debug.Log(obj.name + " bounds ext= " + bound.extents + " center= " + bound.center + " offset=" + boundingCenterOffset);

            dati = new DatiNave();
            dati.positionIndex = id;
            dati.gameObject = obj;
            dati.boundingCenterOffset = boundingCenterOffset;
            dati.is3dText = is3dText;
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "PrepareMaterialAndBounds");
        }

        private void SetTransformData()
        {
            // Dynamic models skip the scene config lookup; static models with no config entry get
            // Vector3.zero.
            if (!dynamicModel)
            {
                ConfigFile.ModelConfig? modelConfig = ConfigurationManager.instance.configuration.sceneConfig.GetModelConfig(id);
                dati.baseWorldPosition = modelConfig.HasValue ? modelConfig.Value.position : Vector3.zero;
            }

            dati.labelsRoot = this.GetCurrentLabelsRoot();
            // Inactive children are included, and one TransformData snapshot is stored per
            // transform, in the same order.
            dati.modelTransformList = obj.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < dati.modelTransformList.Length; i++)
            {
                dati.modelTransformData.Add(new DatiNave.TransformData(dati.modelTransformList[i]));
            }
            if (ManagersHUB.instance.modelsMan != null)
            {
                ManagersHUB.instance.modelsMan.naveAttiva.Add(dati);
                // The active list is re-sorted by positionIndex after each insertion, so it stays
                // ordered by model id.
                ManagersHUB.instance.modelsMan.naveAttiva = ManagersHUB.instance.modelsMan.naveAttiva.OrderBy(x => x.positionIndex).ToList();
            }
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "PrepareMatListForObject");
        }

        private void PrepareSingleMesh()
        {
            obj.RecursiveShow(true);
            if (enableProfiling) SimpleProfiler.PrintElapsed("PrepareModel", "PrepareSingleMesh");
        }


    }

}
