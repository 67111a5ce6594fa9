/*
 * Downloads a procedure's checklist template files and then rebuilds its datasheet form, in this
 * order: login, remote file listing, download of every listed file, and form initialisation.
 */
using Dorlenia;
using UnityEngine;
using FrameS;

namespace Dalvatro{
	public class ChecklistTemplateDownloader : SerialCoroutine {		
		readonly ProcedureInfo procInfo;
		string version ;

		public ChecklistTemplateDownloader (ProcedureInfo procedureInfo, string version = null){
			this.procInfo = procedureInfo;
			this.version = version;
		}

		protected override void DelayedInit() {
			// A null or empty version falls back to the procedure's checklist version.
			if (string.IsNullOrEmpty (version)) {
				version = procInfo.checklistVersion;
			}
			AddChildCoroutine (new LoginRequest (""));
			CoroutineProvider<SerializableFileList> canPropagateProvider =  new FileInfoListDownloader (GenericSettings<Configuration>.instance.loadSharedFileList, null, 0,
				ChecklistManager.mainFolderName, ChecklistManager.GetTemplateFolderSubPath(procInfo, version));
			AddChildCoroutine (canPropagateProvider);
			//default weight to 5
			AddChildCoroutine (new DownloadAllFromFolder (canPropagateProvider, false).SetWeight (5f));
			AddChildCoroutine (new DelegateThread (UpdateProcedureInfo));
		}

		void UpdateProcedureInfo(){
			procInfo.InitDatasheetForm ();
		}
	}
}
