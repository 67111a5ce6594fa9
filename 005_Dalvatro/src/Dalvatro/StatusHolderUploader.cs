/*
 * Saves and removes procedures only locally. Each returned DelegateThread writes StatusHolder's
 * procedure list, and does nothing when StatusHolder is not populated. Neither action uses the
 * animation or the uploadToRemote flag it receives.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public class StatusHolderUploader : AbstractUploader
    {
        public override CoroutineInterface GetSaveAndUploadProcedureCoroutine(ProcedureInfo procedureInfo, DorleniaAnimation anim, bool uploadToRemote = true)
        {
            return new DelegateThread(() =>
            {
                if (!LazyCreateSingleton<StatusHolder>.instance.IsPopulated()) { return; }
                LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
            }, 0);
        }
        public override CoroutineInterface GetRemoveProcedureCoroutine(ProcedureInfo procedureInfo, ModelData modelData)
        {
            return new DelegateThread(() =>
            {
                if (!LazyCreateSingleton<StatusHolder>.instance.IsPopulated()) { return; }
                // The list is saved only if the procedure was actually present in the model's
                // procedureInfos and got removed.
                if (modelData.procedureInfos.Remove(procedureInfo))
                {
                    LazyCreateSingleton<StatusHolder>.instance.SaveProcedureList();
                }
            }, 0);
        }
    }
}
