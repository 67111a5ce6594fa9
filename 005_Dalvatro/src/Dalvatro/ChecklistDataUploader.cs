/*
 * Uploads one recorded checklist as a sequence of child coroutines: a login, then a parallel batch
 * of file uploads, then an update of the remote datasheet record for permanent uploads that have a
 * datasheet. The batch holds the form XML, the HTML report unless the upload is temporary, and
 * each file in the local HTML assets folder. All of them go under remote paths built from the
 * procedure, version and guid.
 */
using System.IO;
using Dorlenia;
using UnityEngine;
using FrameS;


namespace Dalvatro{
	/*
	 * Coroutine to upload a single ChecklistData object: the XML of the recorded
	 * form, together with the html report and its asset files.
	 */
	public class ChecklistDataUploader : SerialCoroutine {
		readonly ProcedureInfo procInfo;
		string version; 
		readonly DatasheetData datasheet;
		readonly string guid;
		readonly bool isTemporary;
		readonly bool updateRemoteProgressStatus;

		/// <summary>
		/// The guid comes from the datasheet, while the version is taken from it later, in
		/// DelayedInit.
		/// </summary>
		public ChecklistDataUploader(ProcedureInfo procedureInfo, DatasheetData datasheet, bool isTemporary = false,
			bool updateRemoteProgressStatus = false){
			this.procInfo = procedureInfo;
			this.datasheet = datasheet;
			this.guid = datasheet.uid;
			this.isTemporary = isTemporary;
			this.updateRemoteProgressStatus = updateRemoteProgressStatus;
		}

		/// <summary>
		/// Without a datasheet, only files are uploaded and no remote datasheet update is queued.
		/// </summary>
		public ChecklistDataUploader(ProcedureInfo procedureInfo, string version, string guid, bool isTemporary = false){
			this.procInfo = procedureInfo;
			this.version = version; 
			this.datasheet = null;
			this.guid = guid;
			this.isTemporary = isTemporary;
			this.updateRemoteProgressStatus = false;
		}

		protected override void DelayedInit(){
			base.DelayedInit();

			AddChildCoroutine(new LoginRequest(""));

			// A blank datasheet version keeps the version from the constructor, which is null when
			// the datasheet constructor was used.
			if (datasheet != null && !string.IsNullOrWhiteSpace(datasheet.version)){
				version = datasheet.version;
			}

			MultiCoroutine uploaders = new ParallelCoroutine(GenericSettings<Configuration>.instance.maxParallelHTTP);
			string xmlPath = ChecklistManager.GetLocalDataFilePath (procInfo, version, guid);
			uploaders.AddChildCoroutine (new ReadAndUploadPositionedFile (xmlPath,
				ChecklistManager.mainFolderName, ChecklistManager.GetRemoteDataFolderSubPath (procInfo, version, guid),
				ChecklistManager.dataFileName, isTemporary));
			if (verbose) {
				Debug.Log ("ChecklistDataUploader: add uploader " + xmlPath);
			}
			if (!isTemporary) {
				uploaders.AddChildCoroutine (new ReadAndUploadPositionedFile (
					ChecklistManager.GetLocalHtmlFilePath (procInfo, version, guid),
					ChecklistManager.mainFolderName, ChecklistManager.GetRemoteDataFolderSubPath (procInfo, version, guid),
					ChecklistManager.htmlFileName, isTemporary));
				if (verbose) {
					Debug.Log ("ChecklistDataUploader: add uploader " + ChecklistManager.GetLocalHtmlFilePath (procInfo, version, guid));
				}
			}
			string htmlAssetsLocalPath = ChecklistManager.GetLocalHtmlAssetsFolderPath (procInfo, version, guid);
			if (Directory.Exists (htmlAssetsLocalPath)) {
				// Only top-level files are queued, each under its own file name; a missing folder
				// adds no asset upload.
				foreach (string file in Directory.GetFiles (htmlAssetsLocalPath)) {
					uploaders.AddChildCoroutine (new ReadAndUploadPositionedFile (file,
						ChecklistManager.mainFolderName, ChecklistManager.GetRemoteHtmlAssetsFolderSubPath (procInfo, version, guid),
						Path.GetFileName (file), isTemporary));
					if (verbose) {
						Debug.Log ("ChecklistDataUploader: add uploader " + file);
					}
				}
			}
			// The batch is queued after the login and before the datasheet update, so the record
			// is sent only after the file batch.
			AddChildCoroutine (uploaders.SetWeight(80f));

			if (!isTemporary && datasheet != null) {
				AddChildCoroutine (new RemoteDatasheetUpdate (procInfo, datasheet, updateRemoteProgressStatus));
				if (verbose) {
					Debug.Log ("ChecklistDataUploader: add database uploader for guid= " + guid);
				}
			}
		}
	}
}
