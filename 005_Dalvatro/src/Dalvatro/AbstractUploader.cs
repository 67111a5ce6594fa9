/*
 * Component contract for upload work: one coroutine saves a procedure's animation and optionally
 * uploads it to the remote, another removes a procedure from a model.
 */
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
    public abstract class AbstractUploader : MonoBehaviour
    {
        public abstract CoroutineInterface GetSaveAndUploadProcedureCoroutine(ProcedureInfo procedureInfo, DorleniaAnimation anim, bool uploadToRemote = true);
        public abstract CoroutineInterface GetRemoveProcedureCoroutine(ProcedureInfo procedureInfo, ModelData modelData);
    }
}
