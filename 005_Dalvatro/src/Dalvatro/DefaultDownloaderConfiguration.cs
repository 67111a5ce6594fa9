/*
 * Builds the coroutine chains that synchronise models and download procedure assets.
 * CreateModelsSyncCoroutine runs several steps in series: login (left out when offline), the
 * model-list download, the supervisors fetch and the AI assistant step. The list downloader and
 * the AI step both get the same models list instance. DownloadProcedureAssets sends each procedure
 * type to its own serial chain. These chains log in, fetch what that type needs and, as their last
 * step, mark the procedure available in StatusHolder.
 */
using System.Collections.Generic;
using FrameS;
using Dorlenia;
using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// Standard configuration for syncronization, it can be overrided for specific needs.
    /// </summary>
    public class DefaultDownloaderConfiguration : AbstractDownloaderConfiguration
    {
        // download models coroutine that contains all you have to download from remote and must be parsed
        public override CoroutineProvider<List<ModelData>> CreateModelsSyncCoroutine(List<string> ignoredErrorsList)
        {
            var models = new List<ModelData>();
            var coroutine = new SerialCoroutineProvider<List<ModelData>>();
            // The flag is set on the serial provider so that child failures are tolerated. The
            // supervisors step below is also marked with canIgnoreFailureAsChild.
            coroutine.ignoreChildFailure = true;
            // Offline, no login step is added, so the chain starts straight with the model-list
            // download.
            if (!UserManager.instance.offlineMode)
            {
                coroutine.AddChildCoroutine(new LoginRequest());
            }
            // The downloader gets the shared models list and ignoredErrorsList. SetWeight(80f)
            // gives it a far larger weight than its unweighted siblings.
            coroutine.AddChildCoroutine(new TCModelsListDownloader(models, ignoredErrorsList, this).SetWeight(80f));
            // avoid failure to prevent error popups
            var supervisorCoroutine = new GetSupervisorsCoroutine();
            supervisorCoroutine.canIgnoreFailureAsChild = true;
            // On success the fetched supervisors are stored on ChecklistPlayer and then serialized
            // through StatusHolder.
            supervisorCoroutine.successEvent += () =>
            {
                ChecklistPlayer.supervisors = supervisorCoroutine.GetContent();
                StatusHolder.SerializeSupervisors();
            };
            coroutine.AddChildCoroutine(supervisorCoroutine);
            // add script to download AI assistants
            coroutine.AddChildCoroutine(new AiAssistantParser(models));
            // we have to pass the models (parsed/created in this coroutine) as provider to childs
            coroutine.AddImmediateChildProvider(new BasicContentProvider<List<ModelData>>(models));
            return coroutine;
        }

        public override AbstractRequiredModelFilesProvider CreateRequiredModelFilesProvider(List<ModelData> models)
        {
            return new RequiredModelFilesProvider(models);
        }

        // procedure download
        public override BaseCoroutine DownloadProcedureAssets(ProcedureInfo info)
        {
            // Unknown types log an error and return null, so the caller gets no coroutine for
            // them.
            switch(info.procedureType)
            {
                case ProcedureType.PROC_2D: return Download2DProcedureAsset(info);
                case ProcedureType.PROC_3D: return Download3DProcedureAsset(info);
                case ProcedureType.PROC_AR: return DownloadARProcedureAsset(info);
                default: Debug.LogError(string.Format("unsupported procedure type {0}", info.procedureType)); return null;
            }
        }

        // download the assets (we don't create a single iterator, because we don't have yet an user progress)
        private BaseCoroutine Download2DProcedureAsset(ProcedureInfo procedureInfo)
        {
            // The steps are login, the 2D media download, the checklist template (only when the
            // procedure has a checklist) and then the availability update. That update is placed
            // last so it follows all the downloads.
            var serialCoroutine = new SerialCoroutine();
            // we need to be logged to download asset
            serialCoroutine.AddChildCoroutine(new LoginRequest());
            serialCoroutine.AddChildCoroutine(new MultimediaDownloader(new BasicContentProvider<List<string>>(procedureInfo.used2DMedias)));
            if (procedureInfo.hasChecklist)
            {
                serialCoroutine.AddChildCoroutine(new ChecklistTemplateDownloader(procedureInfo, procedureInfo.checklistVersion));
            }
            serialCoroutine.AddChildCoroutine(new DelegateThread(()=>
            {
                LazyCreateSingleton<StatusHolder>.instance.SetProcedureAvailabilityAndSaveIfNeeded(procedureInfo);
            }));
            return serialCoroutine;
        }

        private BaseCoroutine Download3DProcedureAsset(ProcedureInfo procedureInfo)
        {
            var serialCoroutine = new SerialCoroutine();
            // we need to be logged to download asset
            serialCoroutine.AddChildCoroutine(new LoginRequest());
            // Before the media and materials steps, the 3D chain fetches a file list from the
            // configured scene URL.
            var filesListDownloader = new FileInfoListDownloader(GenericSettings<Configuration>.instance.loadSceneUrl);
            serialCoroutine.AddChildCoroutine(filesListDownloader);
            serialCoroutine.AddChildCoroutine(new MultimediaDownloader(new BasicContentProvider<List<string>>(procedureInfo.used2DMedias)));
            // There are two material passes. The first uses the materials detected for the
            // procedure's slide number. The second uses the procedure's stored usedMaterials list
            // and passes an extra false argument.
            var checkMaterialsCoroutine = new CheckAndLoadMaterialsCoroutine(null, new UsedMaterialsInSlideDetector(procedureInfo.slideNumber, true));
            serialCoroutine.AddChildCoroutine(checkMaterialsCoroutine);
            var checkMaterialsCoroutine2 = new CheckAndLoadMaterialsCoroutine(null, new UsedMaterialsInProcedureProvider(procedureInfo.usedMaterials), false);
            serialCoroutine.AddChildCoroutine(checkMaterialsCoroutine2);
            // Downloads all models of the procedure; its weight of 3 sets it apart from the
            // unweighted steps.
            serialCoroutine.AddChildCoroutine(new LoadAssetsManager.AllModelsDownloadCoroutine(procedureInfo).SetWeight(3f));
            if (procedureInfo.hasChecklist)
            {
                // The 3D checklist branch also syncs this procedure's datasheets with their assets
                // but without the full history.
                serialCoroutine.AddChildCoroutine(new ChecklistTemplateDownloader(procedureInfo, procedureInfo.checklistVersion));
                // Datasheets are synced for the procedure passed in.
                serialCoroutine.AddChildCoroutine(new SyncRemoteDatasheets(procedureInfo, withAssets: true, fullHistory: false));
            }
            // The availability step is given a negligible weight of 0.01.
            serialCoroutine.AddChildCoroutine(new DelegateThread(() =>
            {
                LazyCreateSingleton<StatusHolder>.instance.SetProcedureAvailabilityAndSaveIfNeeded(procedureInfo);
            })
            .SetWeight(0.01f));
            return serialCoroutine;
        }

        private BaseCoroutine DownloadARProcedureAsset(ProcedureInfo procedureInfo)
        {
            // AR procedures reuse the 2D chain unchanged.
            return Download2DProcedureAsset(procedureInfo);
        }
    }
}
