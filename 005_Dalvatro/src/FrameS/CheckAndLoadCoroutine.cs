/*
 * Brings a local folder in line with a server file list. DelayedInit queues, in order, a list
 * source, a CheckObsoleteFiles pass and an AllFilesDownloader. The list source is local file info
 * when offline, otherwise a login request and one or two chained list downloads. The checker
 * compares each listed entry with the local file and fills a download list and a delete list. The
 * downloader turns those lists into parallel presigned-URL downloads and deletions only when it
 * starts, so it relies on the checker finishing before it in the serial chain.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Dorlenia;
using Dorlenia.AmazonS3;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using LitJson;
using Debug = UnityEngine.Debug;

using Dorlenia.UI;
using Dorlenia.HTTP;
using System.Text.RegularExpressions;
using System.Linq;


namespace FrameS
{
	public class CheckAndLoadCoroutine : SerialCoroutineProvider<SerializableFileList> {

		private string mainDownloadUrl;
		private string otherDownloadUrl;
		private string listApi;
		private string otherListApi;
		private string userMsg;
		public string savePath { get; private set; }

		/// <summary>
		/// apiId 0 always gives the main URL; any other id gives the second URL only when one was
		/// set, e.g. apiId 1 with no other URL falls back to the main one.
		/// </summary>
		public string getDownloadUrl(int apiId = 0) {
			if(apiId != 0 && !string.IsNullOrEmpty(otherDownloadUrl)) {
				return otherDownloadUrl;
			}

			return mainDownloadUrl;
		}

		private ContentProvider<List<string>> requiredFilesProvider;

		private bool requireServerFileList;
		private bool updateAvailableFiles;
		private bool encrypt;
		private bool regexEnabled;

		public CheckAndLoadCoroutine(string userMsg,
		                             string listApi, 
		                             string downloadApi, 
		                             string savePath,
		                             ContentProvider<List<string>> requiredFilesProvider = null,
		                             string otherListApi = null,
		                             string otherDownloadApi = null,
		                             bool    requireServerFileList = false,
		                             bool updateAvailableFiles = true,
		                             bool encrypt = false,
		                             bool regexEnabled = false
		) {
			this.savePath = savePath;
			this.mainDownloadUrl = downloadApi;
			this.otherDownloadUrl = otherDownloadApi;
			this.listApi = listApi;
			this.otherListApi = otherListApi;
			this.requiredFilesProvider = requiredFilesProvider;
			this.userMsg = userMsg;
			this.requireServerFileList = requireServerFileList;
			this.updateAvailableFiles = updateAvailableFiles;
			this.encrypt = encrypt;
			this.regexEnabled = regexEnabled;
		}

		static string persistentPath = GenericSettings<Configuration>.instance.persistentAppPath;

		public class CheckObsoleteFiles : BaseThread
		{
			/// <summary>
			/// Both lists are filled by ThreadFunction and read by GetFileDownloader, so the
			/// downloader must be built only after the check has run.
			/// </summary>
			private List<SerializableFileListEntry> filesToDownload = new List<SerializableFileListEntry>();
			private List<string> filesToDelete = new List<string>();

			private ContentProvider<SerializableFileList> provider;
			private CheckAndLoadCoroutine parent;
			private ContentProvider<List<string>> requiredFilesProvider;

			public CheckObsoleteFiles(ContentProvider<SerializableFileList> provider, 
			                          CheckAndLoadCoroutine parent, ContentProvider<List<string>> requiredFilesProvider = null)
			{
				this.provider = provider;
				this.parent = parent;
				this.requiredFilesProvider = requiredFilesProvider;
			}

			int curProgress = 0;
			int totalProgress = 1;

			protected override float GetProgress()
			{
				// Example: after 30 of 120 trimmed entries, progress is 0.25; before the first
				// entry the base progress is used.
				if (running && this.curProgress > 0) {
					return (float)this.curProgress / (float)this.totalProgress;
				}
				return base.GetProgress();
			}

			public int newFilesCount {
				get {
					return filesToDownload.Count;
				}
			}

			List<string> requiredFiles;

		    protected override void BeginExecution()
		    {
		        base.BeginExecution();  
		        // The required list is read once here, before ThreadFunction; a null provider or
		        // null content means no restriction.
		        requiredFiles = requiredFilesProvider == null ? null : requiredFilesProvider.GetContent();
		    }

			public CoroutineInterface GetFileDownloader()
			{
				MultiCoroutine downloader = new ParallelCoroutine(GenericSettings<Configuration>.instance.maxParallelHTTP);

				if(GenericSettings<Configuration>.instance.profileDownloadTime) {
					downloader.beginEvent += () => SimpleProfiler.BeginElapsed("FileDownloader " + parent.getDownloadUrl(), true);
					downloader.endEvent += () => SimpleProfiler.PrintElapsed("FileDownloader " + parent.getDownloadUrl(), null);
				}

				foreach(SerializableFileListEntry entry in filesToDownload) {

					SerialCoroutine childDownload = new SerialCoroutine();
					string downloadUrl = parent.getDownloadUrl(entry.apiId);
					// apiId 0 sends the name as "file_name", other ids as "filename", matching the
					// URL chosen just above.
					string fileNameParameter = entry.apiId == 0 ? "file_name" : "filename";
					DownloadPresignedUrl udr = new DownloadPresignedUrl(downloadUrl, entry.cleanName, fileNameParameter, "url");
					udr.AddPostParameter("platform", "Windows");
					childDownload.AddChildCoroutine(udr);

					string filePath = Path.Combine(parent.savePath, entry.cleanName);

					if(verbose) {
						Debug.Log("saving " + filePath);
					}

					// The binary downloader takes its presigned URL from udr, which runs first in
					// the same serial child.
					BaseCoroutine download = new S3BinaryDownloader(udr, filePath, parent.encrypt);
					// Weight is size in KiB, e.g. a 2048-byte file weighs 2, so larger files count
					// more in overall progress.
					download.weight = ((float)entry.file_size) / 1024f;
					childDownload.AddChildCoroutine(download);

					download.successEvent += () => {
						// Stamping the server time is what lets ExistsAndIsUpdated treat the file
						// as current on the next pass; without it every file would be fetched
						// again.
						File.SetLastWriteTime(filePath, entry.time_stamp);
					};

					download.failureEvent += (errorCode, errorMsg) => {
						try {
							File.Delete(filePath);
						} catch(Exception e) {
							Debug.LogException(e);
						}
					};

					downloader.AddChildCoroutine(childDownload);
				}

				foreach(string fileName in filesToDelete) {
					downloader.AddChildCoroutine(new DeleteFileThread(fileName));
				}

				return downloader;
			}

			protected override void ThreadFunction ()
			{
				SerializableFileList list = provider.GetContent();
				curProgress = 0;

				// Entries are grouped by cleanName and the first of each group is kept. With two
				// list APIs the second appends to the first's list, so main-API entries win.
				var group =  list.list.GroupBy(x=> x.cleanName).ToList();
				List<SerializableFileListEntry> trimmedList = group.Select(y=>y.FirstOrDefault()).ToList();
				 
                var duplicated = group.Where(g => g.Count() > 1)
				        .Select(x=>x.Key);

				foreach(var duplicateName in duplicated) {
					UnityEngine.Debug.LogWarning("Duplicate filename on server: " + duplicateName);
				}

				totalProgress = trimmedList.Count;

				foreach(SerializableFileListEntry entry in trimmedList) {
					++curProgress;

					// Any name without an extension is skipped, e.g. both "models/" and "README".
					if(string.IsNullOrEmpty(Path.GetExtension(entry.name)))
					{
						continue; //Dont download folders
					}

					string filePath = Path.Combine(parent.savePath, entry.cleanName);
					FileInfo localFile = new FileInfo(filePath);

					bool updating = false;

					// File length is compared only when encrypt is false; the timestamp is always
					// compared.
					if(entry.ExistsAndIsUpdated(localFile, !parent.encrypt)) {
						if(verbose) {
							Debug.Log("File exist updated, skipping: " + filePath);
						}
						continue;
					}

					// An outdated local copy is refreshed regardless of the required list when
					// updateAvailableFiles is set.
					if (localFile.Exists && this.parent.updateAvailableFiles) {
						updating = true;
					}

					// Otherwise a file is fetched only if some required name equals cleanName or,
					// with regexEnabled, matches it as a pattern.
					if (!updating && requiredFiles != null) {
						if (!requiredFiles.Any( x=> x == entry.cleanName || (parent.regexEnabled && Regex.IsMatch(entry.cleanName, x)))) {
							continue;
						}
					}

					if(verbose) {
						Debug.Log("adding DOWNLOAD entry >>> " + entry.name);
					}

					filesToDownload.Add(entry);
				}

				//verify all files to delete
				if(Directory.Exists(parent.savePath)){
					// Only top-level files are checked, and names match case-insensitively; listed
					// files skipped above are still in trimmedList and so are kept.
					foreach(string currentPath in Directory.GetFiles(parent.savePath, "*.*")) {

						string fileName = Path.GetFileName(currentPath);

						if(!trimmedList.Any(x=> x.cleanName.ToLowerInvariant() == fileName.ToLowerInvariant())) {
							if(verbose) {
								Debug.Log("adding DELETE entry >>> " + fileName);
							}
							filesToDelete.Add(Path.Combine(parent.savePath, fileName));
						}
					}
				}
			}
		}

		public class AllFilesDownloader : SerialCoroutine
		{
			public bool enableDownload = true;
			private CheckObsoleteFiles provider;

			public AllFilesDownloader(CheckObsoleteFiles checker) {
				this.provider = checker;
			}

			protected override void DelayedInit ()
			{
				if(enableDownload) {
					AddChildCoroutine(provider.GetFileDownloader());
				}
			}
		}

		protected override void DelayedInit ()
		{
			base.DelayedInit ();


			if (!requireServerFileList) {

				// Unless requireServerFileList is set, an empty (not null) required list yields an
				// empty file list with no login or network request.
				if (requiredFilesProvider != null && requiredFilesProvider.GetContent() != null &&
				   requiredFilesProvider.GetContent().Count == 0) {
					
					AddImmediateChildProvider(new BasicContentProvider<SerializableFileList>(new SerializableFileList()));
					return;

				}
			}

			ContentProvider<SerializableFileList> goodProvider;
			if(LazyCreateSingleton<UserManager>.instance.offlineMode) {
				goodProvider = new GetOfflineFilesInfo(savePath, 0);
				AddImmediateChildProvider(goodProvider);

			} else {
				AddChildCoroutine(new LoginRequest(""));

				CoroutineProvider<SerializableFileList> lastListProvider = new FileInfoListDownloader(listApi);
				if(string.IsNullOrEmpty(otherListApi)) {
					AddChildCoroutineProvider(lastListProvider);
				} else {
					AddChildCoroutine(lastListProvider);

					// The second list starts from the first's list and tags its entries with apiId
					// 1, which getDownloadUrl maps to the other download URL.
					lastListProvider = new FileInfoListDownloader(otherListApi, lastListProvider, 1);
					AddChildCoroutineProvider(lastListProvider);
				}

				goodProvider = lastListProvider;
			}

			CheckObsoleteFiles checker = new CheckObsoleteFiles(goodProvider, this, requiredFilesProvider);
			AddChildCoroutine(checker);

			AllFilesDownloader downloader = new AllFilesDownloader(checker);
			downloader.enableDownload = true;
			downloader.weight = 97;
			AddChildCoroutine(downloader);

			// The progress popup opens only when a user message was given, and it reads
			// downloader.progressPercent.
			downloader.beginEvent += () => {

				if(string.IsNullOrEmpty(userMsg)) {
					return;
				}

				PopupManager.mainPopup.Open(userMsg, PopupManager.PopupType.progress, false, false)
				        .setPercentageProvider(new ProgressBar.PercentProvider(
						() => { 
							return downloader.progressPercent;
						}
					));
			};
		}
	}
}
