/*
 * Downloads every file named in a remote file list, running up to the configured number of HTTP
 * transfers in parallel. If deleteUnavailable is set, local .json files that are not in the list
 * are deleted first. A null provider or null list leaves the coroutine with no children.
 */
using FrameS;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;

namespace Dalvatro
{
	public class DownloadAllFromFolder : ParallelCoroutine
	{
		private readonly ContentProvider<SerializableFileList> fileListProvider;
		private readonly bool deleteUnavailable;
		
		public DownloadAllFromFolder(ContentProvider<SerializableFileList> fileListProvider, bool deleteUnavailable = false) : base(GenericSettings<Configuration>.instance.maxParallelHTTP)
		{
			this.fileListProvider = fileListProvider;
			this.deleteUnavailable = deleteUnavailable;
		}

		protected override void DelayedInit()
		{
			base.DelayedInit();
			SerializableFileList sfl = fileListProvider?.GetContent();
			if (sfl == null)
			{
				return;
			}
			if (deleteUnavailable)
			{
				string localBasePath = sfl.GetLocalFolderBasePath();
				if (!string.IsNullOrWhiteSpace(localBasePath) && Directory.Exists(localBasePath))
				{
					// Only top-level .json files are checked, by bare file name against each
					// entry's cleanName; other files are left in place.
					string[] localFiles = Directory.GetFiles(localBasePath, "*.json");
					foreach(string localFile in localFiles)
					{
						string fName = Path.GetFileName(localFile);
						if(!sfl.list.Any(f => f.cleanName == fName))
						{
							if (verbose) Debug.Log("Deleting " + localFile);
							File.Delete(localFile);
						}
					}
				}
			}
			// One checked downloader per list entry.
			foreach (var sk in sfl.list)
			{
				PositionedFileCheckedDownloader sdi = new PositionedFileCheckedDownloader(sk);
				AddChildCoroutine(sdi);
			}
		}
	}
}
