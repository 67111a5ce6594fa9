/*
 * Downloads the full paginated file list from a URL and, on success, keeps the entry whose file
 * name matches, or null.
 */
using Dorlenia;
using Dorlenia.AmazonS3;

using UnityEngine;
using UnityEngine.Events;

using LitJson;
using Debug = UnityEngine.Debug;

using System.Xml.Serialization;

namespace FrameS {
	public class SingleFileInfoDownloader : SerialCoroutine, CoroutineProvider<SerializableFileListEntry?> {
		private SerializableFileListEntry? content;

		public SerializableFileListEntry? GetContent() {
			return content;
		}

		public void FreeContent() {
			this.content = null;
		}

		public SingleFileInfoDownloader(string url, string fileName) {
			CoroutineProvider<SerializableFileList> provider = new FileInfoListDownloader(url, null);
			AddChildCoroutine(provider);
			
			// Content stays null after a failed list download, because only the success event sets
			// it.
			provider.successEvent += () => {
				if(provider.GetContent() != null)
					content = provider.GetContent().GetRemoteFileData(fileName);
			};
		}
	}
}
