/*
 * Describes a remote file listing and downloads it page by page. SerializableFileListEntry holds
 * one listed object and checks whether the matching local file is present and current;
 * SerializableFileList collects entries plus an optional folder base. FileInfoListDownloader
 * fetches one page through a ListDownloader, an S3TextDownloader and a FileListParserS3. It then
 * appends another FileInfoListDownloader that either fetches the next page with the parser's
 * continuation token or just passes the accumulated list on.
 */
using System;
using System.Collections.Generic;

using Dorlenia;
using Dorlenia.AmazonS3;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

using LitJson;
using Debug = UnityEngine.Debug;

using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace FrameS
{
	[Serializable]
	public struct SerializableFileListEntry {
		public string name;
		 
		//! Size
		public ulong file_size;

		public DateTime time_stamp;

		//! api id used to download this entry
		public int apiId;
		public bool supportFolders;
        /// <summary>
        /// Last path segment of name; equality on it is how entries are matched with local files
        /// and with each other.
        /// </summary>
        internal string cleanName { get { return Path.GetFileName(name); } }
		internal string mainPath { get { return IOUtility.EnumerateSplitFolders(name, true).First(); } }
		/// <summary>
		/// Joins with UrlCombine every segment EnumerateSplitFolders yields after its first two;
		/// the result is an empty string when there are none.
		/// </summary>
		internal string subPath { get {
				var res = "";
				foreach(var path in IOUtility.EnumerateSplitFolders(name, true).Skip(2)) {
					if( string.IsNullOrEmpty(res) ) {
						res = path;
					} else {
						res = IOUtility.UrlCombine(res, path);
					}
				}
				return res;
			}
		}

		/// <summary>
		/// Current means the last-write time equals time_stamp exactly; with checkSize the byte
		/// length must also equal file_size. A missing file is never current.
		/// </summary>
		public bool ExistsAndIsUpdated( FileInfo info, bool checkSize = false) {
			
			if (info.Exists) {
				if(checkSize && info.Length != (long) this.file_size)
					return false;
				return info.LastWriteTime == this.time_stamp;
			}

			return false;
		}

		/// <summary>
		/// Uses the supportFolders argument, not the field of the same name, to choose between a
		/// basePath/mainPath/subPath/cleanName path and a basePath/cleanName path.
		/// </summary>
		public bool ExistsAndIsUpdated( string basePath, bool checkSize = false, bool supportFolders = false) {
			string path;
			if(supportFolders) {
				path = IOUtility.SanifyPath(Path.Combine(basePath, this.mainPath, this.subPath, this.cleanName));
			} else {
				path = IOUtility.SanifyPath(Path.Combine(basePath, this.cleanName));
			}

			FileInfo info = new FileInfo(path);
			return ExistsAndIsUpdated(info, checkSize);
		}
	}

	public class SerializableFileList {
		public List<SerializableFileListEntry> list = new List<SerializableFileListEntry>();

		public string mainPath;
		public string subPath;

		/// <summary>
		/// The first match by cleanName wins; First throws when nothing matches, and the catch
		/// turns that into null.
		/// </summary>
		public SerializableFileListEntry? GetRemoteFileData(string fileName) {
			try {
				return list.First(x => x.cleanName == fileName);
			} catch {
				return null;
			}
		}

		// returns the local folder for downloaded content,
		// or null when no main path is set
		public string GetLocalFolderBasePath() {
			if(string.IsNullOrWhiteSpace(mainPath))
				return null;

			return IOUtility.SanifyPath(Path.Combine(GenericSettings<Configuration>.instance.persistentAppPath, mainPath, subPath));
		}
	}

	public class FileInfoListDownloader : SerialCoroutineProvider<SerializableFileList> {
		/// <summary>
		/// Caps the chain: levels 0 to 9 each fetch a page and level 10 only hands on the list, so
		/// at most 10 requests of up to 1000 keys each are made.
		/// </summary>
		private readonly static int MAX_RECURSIONS = 10;

		private readonly string url;
		private ContentProvider<SerializableFileList>  prevContent;
		private FileListParserS3 prevListProvider;
		private readonly int recursionLevel;
		private readonly int apiId;
		private readonly string mainPath;
		private readonly string subPath;

		public FileInfoListDownloader(string url, ContentProvider<SerializableFileList>  prevContent = null, int apiId = 0,
		                              string mainPath = null, string subPath = null) {
			this.url = url;
			this.prevContent = prevContent;
			this.prevListProvider = null;
			this.recursionLevel = 0;
			this.apiId = apiId;
			this.mainPath = mainPath;
			this.subPath = subPath;
		}

		private FileInfoListDownloader(string url, FileListParserS3 prevListProvider, int recursionLevel, int apiId,
		                               string mainPath, string subPath) {
			this.url = url;
			this.prevContent = null;
			this.prevListProvider = prevListProvider;
			this.recursionLevel = recursionLevel;
			this.apiId = apiId;
			this.mainPath = mainPath;
			this.subPath = subPath;
		}

		protected override void DelayedInit ()
		{
			if(verbose) {
				Debug.Log(string.Format("DelayedInit prevListProvider= {0}, url={1}, mainPath={2}, subPath={3}", prevListProvider, url, mainPath, subPath));
			}
			// From the second link on, a previous parser with no continuation token already holds
			// the complete list.
			if (prevListProvider != null) {
				if(verbose) {
					Debug.Log("prevListProvider.requireContinuation= " + prevListProvider.requireContinuation + " recursion " + recursionLevel);
				}
				if (prevListProvider.requireContinuation == false) {
					//If we dont have the next page token, we dont need to create a new instance, just add a provider with prev results
					AddImmediateChildProvider (prevListProvider);
					return;
				}
			}

			if (recursionLevel >= MAX_RECURSIONS) {
				AddImmediateChildProvider (prevListProvider);
				return;
			}

			CoroutineProvider<string> listUrlDownloader = new ListDownloader (url, true, prevListProvider == null ? null : prevListProvider.continueToken,
				mainPath, subPath);

			AddChildCoroutine(listUrlDownloader);

			CoroutineProvider<string> s3Downloader = new S3TextDownloader(listUrlDownloader, false);
			AddChildCoroutine (s3Downloader);

			bool checkSupportFolders = !string.IsNullOrEmpty(mainPath);

			// The top level starts from the caller's prevContent; later levels pass the previous
			// parser's list, which the new parser appends to, so all pages end in one list object.
			var PreviousContent = prevContent != null ? prevContent.GetContent() : prevListProvider == null ? null : prevListProvider.GetContent();
			FileListParserS3 listProvider = new FileListParserS3 (s3Downloader, PreviousContent,
				apiId, checkSupportFolders, mainPath, subPath);
			listProvider.successEvent += () => {
				s3Downloader.FreeMemory();
			};
			AddChildCoroutine (listProvider);

			// The next link is added as the provider child, so the finished list is read from the
			// last link of the chain.
			AddChildCoroutineProvider (new FileInfoListDownloader(url, listProvider, recursionLevel + 1, apiId, mainPath, subPath));
		}
	}
}
