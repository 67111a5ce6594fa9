/*
 * Downloads a checklist's remote files by queuing three child coroutines. The first is a login
 * request, the second lists the remote folder for this procedure, version and guid, and the third
 * downloads every file that listing returns, being handed the listing object itself.
 */
using Zallevel;
using Dorlenia;

namespace Dalvatro
{
    public class ChecklistDataDownloader : SerialCoroutine
    {
        readonly ProcedureInfo procInfo;
        string version;
        readonly string guid;

        public ChecklistDataDownloader(ProcedureInfo procedureInfo, string guid, string version = null)
        {
            this.procInfo = procedureInfo;
            this.guid = guid;
            this.version = version;
        }

        protected override void DelayedInit()
        {
            // A null or empty version falls back to the procedure's checklistVersion as it is at
            // initialization, not at construction.
            if(string.IsNullOrEmpty(version))
            {
                version = procInfo.checklistVersion;
            }
           
            AddChildCoroutine(new FrameS.LoginRequest(""));

            // GetFileInfoList
            var remoteFileDataProvider = new FrameS.FileInfoListDownloader(GenericSettings<Configuration>.instance.loadSharedFileList, null, 0, ChecklistManager.mainFolderName, ChecklistManager.GetRemoteDataFolderSubPath(procInfo, version, guid));
            AddChildCoroutine(remoteFileDataProvider);

            // Download all remote files
            AddChildCoroutine(new DownloadAllFromFolder(remoteFileDataProvider, true));
        }
    }
}
