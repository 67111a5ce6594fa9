/*
 * Asks a web service for a presigned download URL for one file and exposes that URL as its string
 * content. The POST carries the file name, any extra parameters added before running, and the
 * logged user's session token. The JSON reply is read either from a named field or from the first
 * element of a result array.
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

namespace FrameS {
	public class DownloadPresignedUrl : BaseCoroutine, CoroutineProvider<string> {
		private TextFileDownloadRequest downloader;

		private string url;
		private string jsonNameField;
		private string fileName;
		private PostHTTPRequest request;

		public DateTime time_stamp { get; private set; }

		private string content = "";

		public DownloadPresignedUrl(string serviceUrl, string fileName, string fileNameParameter = "file_name", string jsonNameField = "url") {
			this.url = serviceUrl;
			this.jsonNameField = jsonNameField;
			this.fileName = fileName;
			request = new PostHTTPRequest(url);
			// The file name goes under fileNameParameter, so callers choose the key the service
			// expects.
			AddPostParameter(fileNameParameter, fileName);
		}

		public void AddPostParameter(string key, string value) {
			request.addField(key, value);
		}

		public string GetContent() {
			return content;
		}
		
		public void FreeContent() {
			content = null;
		}

		protected override float GetProgress ()
		{
			if (downloader != null)
				return downloader.progress;
			return base.GetProgress ();
		}

		public override IEnumerator MainCoroutine() {
			User user = LazyCreateSingleton<UserManager>.instance.loggedUser;

			// The token is added when the coroutine runs, not in the constructor, so it belongs to
			// whoever is logged in at that moment.
			request.addField("token", user.sessionToken);

			if(verbose) {
				Debug.Log("DownloadPresignedUrl url = " + request.GetAddress() + "\n" + fileName);
			}

			downloader = new TextFileDownloadRequest(request);
			downloader.verbose = verbose;

			if (blocking)
				downloader.RunAsChildBlocking (this);
			else
				yield return downloader.RunAsChild (this);

			if(verbose) {
				Debug.Log("DownloadPresignedUrl response= " + downloader.GetContent());
			}

			if(downloader.success) {
				content = "";
				LitJson.JsonData data = LitJson.JsonMapper.ToObject(downloader.GetContent());
				// creation_date is parsed as unsigned seconds; text that fails to parse leaves 0,
				// which is still converted into time_stamp.
				if(data.ContainsKey(jsonNameField)) {
					content = data[jsonNameField].ToString();

					if(data.ContainsKey("creation_date")) {
						string creationText = data["creation_date"].ToString();
						uint creationTime = 0;
						uint.TryParse(creationText, out creationTime);
						this.time_stamp = TimeUtility.UnixTimeStampToDateTime(creationTime);
					}

				} else if(data.ContainsKey("result") && data["result"].Count > 0) {
					// Only the first element of "result" is used; subclasses see it through
					// CompletedWithParameters before its "response" value becomes the content.
					LitJson.JsonData fileData = data["result"][0];
					CompletedWithParameters(fileData);

					if(fileData.ContainsKey("response")) {
						content = fileData["response"].ToString();
					}
				}

				// Either reply shape without a usable value leaves content empty, which is
				// reported as failure code -1 with the raw reply.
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

		protected override void StopExecution ()
		{
			base.StopExecution ();
			if (downloader != null) {
				downloader.Stop ();
			}
		}

		/// <summary>
		/// Empty hook; overriding it lets a subclass read extra fields of the first result element.
		/// </summary>
		protected virtual void CompletedWithParameters(JsonData fileData) {
			
		}
	}
}
