/*
 * Downloads only the named files from a remote file list, in parallel up to the configured HTTP
 * limit. Names are deduplicated, and names the list does not contain are skipped.
 */
using FrameS;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Dorlenia;

namespace Dalvatro
{
	public class DownloadSelectedFromFolder : ParallelCoroutine
	{
		private readonly ContentProvider<SerializableFileList> remoteFileListProvider;
		private readonly List<string> filesToDownload;

		public DownloadSelectedFromFolder(ContentProvider<SerializableFileList> fileListProvider, List<string> filesToDownload)
			: base(GenericSettings<Configuration>.instance.maxParallelHTTP)
		{
			this.remoteFileListProvider = fileListProvider;
			this.filesToDownload = filesToDownload;
		}

		protected override void DelayedInit()
		{
			base.DelayedInit();
			// A null provider or null content schedules nothing.
			if (remoteFileListProvider?.GetContent() == null)
			{
				return;
			}
			SerializableFileList sfl = remoteFileListProvider.GetContent();
			foreach (var fName in filesToDownload.Distinct())
			{
				// GetRemoteFileData gives a nullable value; a null result means the name is not in
				// the remote list.
				var remoteFileData = sfl.GetRemoteFileData(fName);
				if (remoteFileData != null)
				{
					PositionedFileCheckedDownloader sdi = new PositionedFileCheckedDownloader(remoteFileData.Value);
					AddChildCoroutine(sdi);
				}
			}
		}
	}
}
