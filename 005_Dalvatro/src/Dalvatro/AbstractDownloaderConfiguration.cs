/*
 * Declares the component contract for downloads: factories for the coroutine that syncs the model
 * list, the provider of the models' required files, and the coroutine that downloads a procedure's
 * assets.
 */
using UnityEngine;
using System.Collections.Generic;
using Dorlenia;

namespace Dalvatro
{
    public abstract class AbstractDownloaderConfiguration : MonoBehaviour
    {
        public abstract CoroutineProvider<List<ModelData>> CreateModelsSyncCoroutine(List<string> ignoredErrorsList);
        public abstract AbstractRequiredModelFilesProvider CreateRequiredModelFilesProvider(List<ModelData> models);
        public abstract BaseCoroutine DownloadProcedureAssets(ProcedureInfo info);
    }
}
