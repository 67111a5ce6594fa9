/*
 * Checks, without network access, whether everything a procedure needs is already on disk. This
 * covers its 2D media in the shared folder, its materials, scene config and model bundles for 3D
 * procedures, and its checklist template. It returns false at the first missing item and true
 * otherwise. Each folder is listed once by a GetOfflineFilesInfo, and that provider's cache lets
 * every GetContent call inside a loop reuse the same listing.
 */
using System.IO;
using System.Linq;
using Dorlenia;

namespace FrameS
{
    public static class OfflineUtility
    {
        public static bool CheckProcedureFiles(string sceneName, Dalvatro.ProcedureInfo procedureInfo)
        {
            var sharedFilesProvider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.sharedPath, 0);
            // Every 2D media name must resolve to an entry in the shared folder listing.
            foreach (var media in procedureInfo.used2DMedias)
            {
                var remoteFile = sharedFilesProvider.GetContent().GetRemoteFileData(media);
                if (!remoteFile.HasValue)
                {
                    return false;
                }
            }

            // Materials, the scene config and model bundles are checked only for PROC_3D
            // procedures.
            if (procedureInfo.procedureType == Dalvatro.ProcedureType.PROC_3D)
            {
                var matCustomFilesProvider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.matCustomPath, 0);
                foreach (var mat in procedureInfo.usedMaterials)
                {
                    var remoteFile = matCustomFilesProvider.GetContent().GetRemoteFileData(mat);
                    if (!remoteFile.HasValue)
                    {
                        return false;
                    }
                }

                // Returns false if the scene config file is not cached locally.
                var sceneConfigPath = Path.Combine(
                    GenericSettings<Configuration>.instance.persistentScenePath, sceneName,
                    GenericSettings<Configuration>.instance.sceneConfigFile);
                if (!File.Exists(sceneConfigPath))
                {
                    return false;
                }
                // The config is read from the local scene folder, and each check after this
                // depends on the models it lists.
                var sceneConfigString = File.ReadAllText(sceneConfigPath);
                var myConfigFile = ConfigFile.Deserialize(sceneConfigString);
                // Keeps only the models whose id string appears in allUsedGuids. Example: a config
                // with models A and B and a procedure using only B requires only B's bundle.
                myConfigFile.models = myConfigFile.models.Where(x => procedureInfo.allUsedGuids.Any(y => y == x.id.ToString())).ToList();
                {
                    var modelFilesProvider = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.persistentBundlePath, 0);
                    foreach (var model in myConfigFile.models)
                    {
                        // Bundles are looked up by model name in the persistent bundle folder.
                        var remoteFile = modelFilesProvider.GetContent().GetRemoteFileData(model.modelName);
                        if (!remoteFile.HasValue)
                        {
                            return false;
                        }
                    }
                }
            }

            if (procedureInfo.hasChecklist)
            {
                // The template folder depends on the procedure and its checklistVersion, so a
                // template for another version does not count.
                var checklistTemplateFilesProvider = new GetOfflineFilesInfo(
                    Dalvatro.ChecklistManager.GetLocalTemplateFolderPath(procedureInfo, procedureInfo.checklistVersion), 0);

                var remoteFile = checklistTemplateFilesProvider.GetContent().GetRemoteFileData(Dalvatro.ChecklistManager.templateFileName);
                if (!remoteFile.HasValue)
                {
                    return false;
                }
            }

            return true;
        }

    }
}
