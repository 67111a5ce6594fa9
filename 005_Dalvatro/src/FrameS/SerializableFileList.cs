/*
 * Turns a list-service call into file entries. ListDownloader POSTs the session token, a 1000-key
 * page size, an optional continuation token, optional main and sub paths and a platform name. It
 * exposes either the raw reply or, with parseS3Url, the "url" field of its JSON. FileListParserS3
 * reads XML text from its provider as a ListBucketResult, appends one entry per listed object to
 * its list, and keeps NextContinuationToken so a caller can ask for the next page.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Dorlenia;
using Dorlenia.AmazonS3;
using Dorlenia.HTTP;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

using LitJson;
using Debug = UnityEngine.Debug;

using System.Xml.Serialization;

namespace FrameS
{
	public class FileListParserS3 : BaseCoroutine, CoroutineProvider<SerializableFileList> {
		private CoroutineProvider<string> provider;
		public string continueToken  { get; private set;}
		public bool requireContinuation {
			get {
				return !string.IsNullOrEmpty(continueToken);
			}
		}

		private SerializableFileList list = new SerializableFileList();
		private readonly int apiId;
		private readonly bool supportFolders;

		public FileListParserS3(CoroutineProvider<string> provider,
								SerializableFileList continuingList = null,
								int apiId = 0, bool supportFolders = false,
								string mainPath = null, string subPath = null) {
			this.provider = provider;
			this.apiId = apiId;
			this.supportFolders = supportFolders;

			this.continueToken = null;

			// A continuing list is used as given, by reference, so new entries go into the
			// caller's list.
			if(continuingList != null) {
				this.list = continuingList;
			}

			// Folder paths are set only with supportFolders; on a continuing list they overwrite
			// that shared list's values.
			if(supportFolders) {
				list.mainPath = mainPath;
				list.subPath = subPath;
			}
		}

		public SerializableFileList GetContent() {
			return list;
		}
		
		public void FreeContent() {
			list = new SerializableFileList();
		}

		public override void FreeMemory() {
			base.FreeMemory();
			FreeContent();
		}
		
		public override IEnumerator MainCoroutine() {

			// Empty provider text fails at once with code -1, before any XML parsing.
			if(string.IsNullOrEmpty(provider.GetContent())) {
				CallCompletedWithFailure(-1, "Empty file list");
				yield break;
			}

			try {

				ListBucketResult result = XmlSerialize<ListBucketResult>.Deserialize(provider.GetContent(), null);

				continueToken = result.NextContinuationToken;

				if(verbose) {
					Debug.Log("continueToken= " + continueToken);
				}

				// Capacity is raised once for the whole page instead of growing on each Add.
				list.list.Capacity = list.list.Count + result.Contents.Count;

				for(int i = 0; i < result.Contents.Count; i++) {

					SerializableFileListEntry entry = new SerializableFileListEntry();

					Contents fileData = result.Contents[i];

					entry.apiId = apiId;
					entry.supportFolders = supportFolders;

					// Keys are URL-unescaped, so cleanName and the folder segments work on the
					// decoded name.
					entry.name = UnityWebRequest.UnEscapeURL(fileData.Key);
					entry.file_size = fileData.Size;

					System.DateTime saveTime; 
					// An unparsable LastModified leaves time_stamp at default(DateTime).
					if(System.DateTime.TryParse(fileData.LastModified, out saveTime)) {
						entry.time_stamp = saveTime;
					}

					list.list.Add(entry);
				}

				CallCompletedWithSuccess();
			} catch(Exception e) {
				CallCompletedWithFailure(e, null);
			}
		}
	}

	public class ListDownloader : BaseCoroutine, CoroutineProvider<string> {
		private TextFileDownloadRequest downloader;

		private readonly string url;
		private readonly bool parseResult;
		private readonly string continueToken;
		private readonly string mainPath;
		private readonly string subPath;

		public ListDownloader(string serviceUrl, bool parseS3Url = false, string continuationToken = null, string mainPath = null, string subPath = null) {
			this.url = serviceUrl;
			this.parseResult = parseS3Url;
			this.continueToken = continuationToken;
			this.mainPath = mainPath;
			this.subPath = subPath;
		}

		private string content = "";

		public string GetContent() {
			return content;
		}
		
		public void FreeContent() {
			content = "";
		}
		
		protected override float GetProgress ()
		{
			if (downloader != null)
				return downloader.progress;
			return base.GetProgress ();
		}

		public override IEnumerator MainCoroutine() {
			User user = LazyCreateSingleton<UserManager>.instance.loggedUser;

			PostHTTPRequest request = new PostHTTPRequest (url);

			if(verbose) {
				Debug.Log("ListDownloader url = " + url + ", customer = " + user.customerName + ", mainPath=" + mainPath + ", subPath=" + subPath);
			}

			request.addField("token", user.sessionToken);
			request.addField("MaxKeys", 1000);

			if(!string.IsNullOrEmpty(continueToken)) {
				request.addField("NextContinuationToken", continueToken);
				if(verbose) {
					Debug.Log("ListDownloader NextContinuationToken= " + continueToken);
				}
			}

			if(!string.IsNullOrEmpty(mainPath)) {
				request.addField ("mainpath", mainPath);
			}

			if(!string.IsNullOrEmpty(subPath)) {
				request.addField ("subpath", subPath);
			}

			// The dynamic model list URL always gets "Windows"; any other URL gets the name of the
			// build platform.
			if (url == GenericSettings<Configuration> .instance.DynamicModelListUrl)
				request.addField ("platform", "Windows");
			else
				request.addField ("platform", ApplicationExtension.GetPlatformName (ApplicationExtension.buildPlatform));

			downloader = new TextFileDownloadRequest(request);
			downloader.verbose = verbose;

			if (blocking)
				downloader.RunAsChildBlocking (this);
			else
				yield return downloader.RunAsChild (this);


			if(verbose) {
				Debug.Log("text= " + downloader.GetContent());
			}

			if(downloader.success) {

				content = downloader.GetContent();

				// With parseResult the reply must be JSON with a "url" field; without one, content
				// becomes empty and the run fails with -1.
				if(parseResult) {
					LitJson.JsonData data = LitJson.JsonMapper.ToObject(content);
					if(data.ContainsKey("url")) {
						content = data["url"].ToString();
					} else {
						content = "";
					}
				}

				if(string.IsNullOrEmpty(content)) {
					CallCompletedWithFailure (-1, "invalid answer " + downloader.GetContent() );
					downloader = null;
				} else {
					CallCompletedWithSuccess ();
				}					
			} else {
				base.CallCompletedWithFailure (downloader, null);
				downloader = null;
			}

		}

		/// <summary>
		/// Stopping also stops an HTTP request that is still in flight.
		/// </summary>
		protected override void StopExecution ()
		{
			base.StopExecution ();
			if (downloader != null) {
				downloader.Stop ();
			}
		}
	}
}
