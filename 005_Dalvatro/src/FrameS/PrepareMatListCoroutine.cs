using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Prepares materials for every DefaultCustomMaterialsData under a model's LabelsRoot, then
    /// stores the model's initial material list in the shared material status. It succeeds at once
    /// when no material manager exists, and it fails with code -1 when the provider or its content
    /// is null. The work is spread over frames: it yields whenever more than 0.1 s of real time has
    /// passed since the last yield. Progress counts one step per component plus one for the final
    /// save.
    /// </summary>
    public class PrepareMatListCoroutine : BaseCoroutine
    {

        private ContentProvider<LabelsRoot> objProvider;
        private bool dynamicLoad;

        private int curStep = 0;
        private int totalSteps = 1;

        public PrepareMatListCoroutine(ContentProvider<LabelsRoot> objProvider, bool dynamicLoad = false)
        {
            this.objProvider = objProvider;
            this.dynamicLoad = dynamicLoad;
        }

        protected override float GetProgress()
        {
            // With 4 components totalSteps is 5, so after 2 components progress reads 0.4.
            if (running && totalSteps != 0) return (float)curStep / (float)totalSteps;
            return base.GetProgress();
        }

        public override IEnumerator MainCoroutine()
        {
            if (ManagersHUB.instance.matMan == null)
            {
                CallCompletedWithSuccess(); // skip if no matManager
                yield break;
            }
            if (objProvider == null || objProvider.GetContent() == null)
            {
                CallCompletedWithFailure(-1, "object null");
                yield break;
            }

            curStep = 0;
            totalSteps = 1;

            float lastTime = Time.realtimeSinceStartup;
            LabelsRoot obj = objProvider.GetContent();
            if (verbose)
            {
                Debug.Log("prepare " + obj.name + " dynamicLoad = " + dynamicLoad);
            }
            // One list collects the results of every PrepareSingleMatForObject call and is then
            // saved as a whole under obj.objId.
            SharedMaterialStatus.SyncAllMat modelMatList = new SharedMaterialStatus.SyncAllMat();
            DefaultCustomMaterialsData[] cmdList = obj.GetComponentsInChildren<DefaultCustomMaterialsData>();
            totalSteps = cmdList.Length + 1;
            foreach (DefaultCustomMaterialsData cmd in cmdList)
            {
                ManagersHUB.instance.matMan.PrepareSingleMatForObject(obj, cmd, modelMatList, dynamicLoad);

                curStep++;
                if (Time.realtimeSinceStartup - lastTime > 0.1f)
                {
                    lastTime = Time.realtimeSinceStartup;
                    yield return null;
                }
            }

            ManagersHUB.instance.sharedMatStatus.SaveInitialMaterialsForModel(obj.objId, dynamicLoad, modelMatList);

            curStep++;

            CallCompletedWithSuccess();
        }
    }

}
