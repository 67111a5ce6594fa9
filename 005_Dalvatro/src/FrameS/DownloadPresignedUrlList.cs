/*
 * Fetches a set of presigned URLs from a web service in one POST and exposes them as a name-to-URL
 * dictionary. The logged user's session token is added at run time, and the reply's "result"
 * object is copied key by key into content.
 */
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
	public class DownloadPresignedUrlList : BaseCoroutine, CoroutineProvider<Dictionary<string, string>> {
		private TextFileDownloadRequest downloader;

		private string service;
		private PostHTTPRequest request;

		public DownloadPresignedUrlList(string serviceUrl) {
			this.service = serviceUrl;
			content.Clear();
			request = new PostHTTPRequest(service);
		}

		public DownloadPresignedUrlList(string serviceUrl, IEnumerable<string> filenames, string fileNameParameter = "file_name", string jsonNameField = "url") {
			this.service = serviceUrl;
			content.Clear();
			request = new PostHTTPRequest(service);
		}

		public void AddPostParameter(string key, string value) {
			request.addField(key, value);
		}

		Dictionary<string, string> content = new Dictionary<string, string>();

        /// <summary>
        /// Returns the same dictionary object that MainCoroutine fills, not a copy.
        /// </summary>
        public Dictionary<string, string> GetContent() {
			return content;
		}
		
		/// <summary>
		/// Replaces the dictionary rather than clearing it, so callers still holding the old one
		/// keep its entries.
		/// </summary>
		public void FreeContent() {
			content = new Dictionary<string, string>();
		}

		/// <summary>
		/// FreeMemory also drops the URLs, so content must be read before memory is freed.
		/// </summary>
		public override void FreeMemory() {
			base.FreeMemory();
			FreeContent();
		}

		protected override float GetProgress ()
		{
			if (downloader != null)
				return downloader.progress;
			return base.GetProgress ();
		}

		public override IEnumerator MainCoroutine() {
			User user = LazyCreateSingleton<UserManager>.instance.loggedUser;

			request.addField("token", user.sessionToken);

			if(verbose) {
				Debug.Log("DownloadPresignedUrlList url = " + request.GetAddress());
			}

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
				LitJson.JsonData data = LitJson.JsonMapper.ToObject(downloader.GetContent());

				if(data.ContainsKey("result")) {

					var result = data["result"];
					// Each key of "result" becomes a dictionary key holding its value's text, e.g.
					// {"result":{"a.bin":"u1"}} gives content["a.bin"] = "u1"; an existing key is
					// overwritten.
					foreach(var name in result.Keys) {
						content[name] = result[name].ToString();
						if(verbose) {
							Debug.Log("url[" + name + "] = " + content[name]);
						}
					}

					CallCompletedWithSuccess ();
				} else {
					CallCompletedWithFailure (-1, "invalid answer " + downloader.GetContent() );
					downloader = null;
				}

			} else {
				base.CallCompletedWithFailure (downloader, null);
				downloader = null;
			}
		}
	
	}
}
