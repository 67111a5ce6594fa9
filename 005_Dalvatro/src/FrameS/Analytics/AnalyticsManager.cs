/*
 * Queues analytics records for sessions and procedures and delivers them to the server one at a
 * time, keeping them in an XML file while offline. Open and close calls record each session's id
 * in sessionsIds under its name, build a stored record and pass it to EnqueueAnalytic, which drops
 * records without a session id. Online, UploadFirstFromQueue runs a login-then-upload chain for
 * the queue head. Success dequeues that record and starts the next, while failure keeps it and
 * retries after a delay. Offline, every enqueue rewrites the file with the whole queue, and
 * ReadStoredData loads that file back and subscribes to connection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Unity;
using Dorlenia;
using Dalvatro;

namespace FrameS.Analytics
{
	public class AnalyticsManager : LazyCreateSingleton<AnalyticsManager>
	{

		/// <summary>
		/// Open sessions keyed by session name; a name maps to at most one session, and adding it
		/// again replaces the earlier entry and its id.
		/// </summary>
		private Dictionary<string, SessionInfo> sessionsIds = new Dictionary<string, SessionInfo>();
		/// <summary>
		/// Records waiting for upload, oldest first; the head stays queued until its upload
		/// succeeds, so a failed upload does not remove it.
		/// </summary>
		private Queue<BaseStoredAnalytics> analyticsQueue = new Queue<BaseStoredAnalytics>();
		/// <summary>
		/// Snapshot taken by CloseAllSessions and consumed and cleared by ReopenAllSessions; it is
		/// null outside that pair of calls.
		/// </summary>
		private Dictionary<string, SessionInfo> sessionsToReopen;
		/// <summary>
		/// Built once by GetXmlOverrides and shared by every serialize and deserialize call;
		/// lockHandle guards its creation.
		/// </summary>
		private static XmlAttributeOverrides xmlOverrides = null;
		private static System.Object lockHandle = new System.Object();

		private const string PROCEDURE_SESSION_NAME = "Procedure";

		/// <summary>
		/// Uploads start only when Installer accepts this version string; otherwise online records
		/// stay in memory until a later upload or save picks them up.
		/// </summary>
		public static bool IsAPIavailable()
		{
			return Installer.IsAPIavailable("2.4.0");
		}

#region Session GET, SET, ADD, REMOVE

		/// <summary>
		/// Returns null for an unknown name; pass allowsMissing when absence is expected, as
		/// ProcedureProgress does, to skip the warning.
		/// </summary>
		private string GetSessionId(string sessionName, bool allowsMissing = false)
		{
			SessionInfo info;
			if (sessionsIds.TryGetValue(sessionName, out info))
				return info.id;

			if (!allowsMissing)
				Debug.LogWarning("GetSessionId(" + sessionName + ") session not found");
			return null;
		}


		private void AddSession(string sessionName, string sessionId, string procedureName = null, string sceneName = null)
		{
			sessionsIds[sessionName] = new SessionInfo(sessionId, procedureName, sceneName);
		}


		/// <summary>
		/// Keeps the latest open or progress record so a later close or reopen can rebuild step and
		/// completion values from it.
		/// </summary>
		private void UpdateSession(string sessionName, BaseStoredAnalytics storedAnalytics)
		{
			SessionInfo info;
			if (sessionsIds.TryGetValue(sessionName, out info))
				info.lastValues = storedAnalytics;
			else
				Debug.LogWarning("UpdateSession(" + sessionName + ") session not found");
		}

		private void RemoveSession(string sessionName)
		{
			sessionsIds.Remove(sessionName);
		}


		private void CloseAllSessions()
		{
			// The loop works on this copy because CloseSession and ProcedureClose remove entries
			// from sessionsIds, which would break enumeration of the live dictionary.
			sessionsToReopen = new Dictionary<string, SessionInfo>(sessionsIds);
			{
				// close sessions in offline mode
				bool previousOfflineMode = UserManager.instance.offlineMode;
				// Forcing offline mode makes EnqueueAnalytic write each close record to the file
				// instead of starting an upload; the previous mode is restored afterwards.
				UserManager.instance.offlineMode = true;

				foreach (KeyValuePair<string, SessionInfo> pair in sessionsToReopen)
				{
					// The procedure session is closed from its stored last values, because the
					// public ProcedureClose needs a live animation.
					if (pair.Key == PROCEDURE_SESSION_NAME)
						ProcedureClose(pair.Value?.lastValues);
					else
						CloseSession(pair.Key);
				}
				UserManager.instance.offlineMode = previousOfflineMode;
			}
		}

		private void ReopenAllSessions()
		{
			// Each name is reopened under a new GUID, not the id it had before closing.
			foreach (KeyValuePair<string, SessionInfo> pair in sessionsToReopen)
			{
				if (pair.Key == PROCEDURE_SESSION_NAME)
					ProcedureOpen(pair.Value);
				else
					OpenSession(pair.Key);
			}
			sessionsToReopen = null;
		}

#endregion

		public bool IsSessionOpen(string sessionName)
		{
			return sessionsIds.ContainsKey(sessionName);
		}


		public void OpenSession(string sessionName)
		{
			StoredOpenSession storedAnalytics = new StoredOpenSession
			{
				session_name = sessionName,
				session_id = Guid.NewGuid().ToString()
			};

			AddSession(storedAnalytics.session_name, storedAnalytics.session_id);

			EnqueueAnalytic(storedAnalytics);
		}

		public void CloseSession(string sessionName)
		{
			// The id is read before RemoveSession drops it; if the name is not open the id is null
			// and EnqueueAnalytic discards the record.
			StoredCloseSession storedAnalytics = new StoredCloseSession
			{
				session_name = sessionName,
				session_id = GetSessionId(sessionName)
			};

			RemoveSession(storedAnalytics.session_name);

			EnqueueAnalytic(storedAnalytics);
		}



		public bool IsProcedureSessionOpen()
		{
			return sessionsIds.ContainsKey(PROCEDURE_SESSION_NAME);
		}


		public void ProcedureOpen(string sceneName, DorleniaAnimation anim, int stepNum, float progress)
		{
			// Draft animations produce no procedure analytics.
			if (anim.draft) return;

			StoredProcedureOpen storedAnalytics = new StoredProcedureOpen
			{
				session_name = GenericSettings<Configuration>.instance.appType.ToString(),
				session_id = Guid.NewGuid().ToString(),
				procedure_name = anim.name,
				scene_name = sceneName,
				step_id = stepNum,
				step_name = anim?.GetStepByUid(stepNum)?.name,
				completion_percentage = progress
			};

			// Procedure and scene names are kept on SessionInfo because progress records do not
			// carry them, and rebuilding from a progress record needs them.
			AddSession(PROCEDURE_SESSION_NAME, storedAnalytics.session_id, anim.name, sceneName);
			UpdateSession(PROCEDURE_SESSION_NAME, storedAnalytics);

			EnqueueAnalytic(storedAnalytics);
		}


		private void ProcedureOpen(SessionInfo session)
		{
			if (session?.lastValues == null)
			{
				Debug.LogWarning("ProcedureOpen called with info null");
				return;
			}

			StoredProcedureOpen storedAnalyticsToReopen = new StoredProcedureOpen
			{
				session_name = GenericSettings<Configuration>.instance.appType.ToString(),
				session_id = Guid.NewGuid().ToString()
			};

			// Open records carry procedure and scene names themselves; progress records lack them,
			// so those come from SessionInfo.
			if (session?.lastValues is StoredProcedureOpen lastValuesProcedureOpen)
			{
				storedAnalyticsToReopen.procedure_name = lastValuesProcedureOpen.procedure_name;
				storedAnalyticsToReopen.scene_name = lastValuesProcedureOpen.scene_name;
				storedAnalyticsToReopen.step_id = lastValuesProcedureOpen.step_id;
				storedAnalyticsToReopen.step_name = lastValuesProcedureOpen.step_name;
				storedAnalyticsToReopen.completion_percentage = lastValuesProcedureOpen.completion_percentage;
			}
			else if (session?.lastValues is StoredProcedureProgress lastValuesProcedureProgress)
			{
				storedAnalyticsToReopen.procedure_name = session.procedure_name;
				storedAnalyticsToReopen.scene_name = session.scene_name;
				storedAnalyticsToReopen.step_id = lastValuesProcedureProgress.step_id;
				storedAnalyticsToReopen.step_name = lastValuesProcedureProgress.step_name;
				storedAnalyticsToReopen.completion_percentage = lastValuesProcedureProgress.completion_percentage;
			}
			else
			{
				Debug.LogWarning($"ProcedureClose: invalid info type {session?.lastValues}");
				return;
			}
		}




		public void ProcedureProgress(string sceneName, DorleniaAnimation anim, int stepNum, bool interactive, float progress)
		{
			if (anim.draft) return;

			// Progress without an open procedure session first opens one with the same step and
			// progress, so the progress record has an id to attach to.
			if (string.IsNullOrEmpty(GetSessionId(PROCEDURE_SESSION_NAME, true)))
				ProcedureOpen(sceneName, anim, stepNum, progress);

			StoredProcedureProgress storedAnalytics = new StoredProcedureProgress
			{
				session_id = GetSessionId(PROCEDURE_SESSION_NAME),
				step_id = stepNum,
				step_name = anim?.GetStepByUid(stepNum)?.name,
				completion_percentage = progress,
				interactive = interactive
			};

			UpdateSession(PROCEDURE_SESSION_NAME, storedAnalytics);

			EnqueueAnalytic(storedAnalytics);
		}



		public void ProcedureClose(string sceneName, DorleniaAnimation anim, int stepNum, float progress)
		{
			if (anim.draft) return;

			StoredProcedureClose storedAnalytics = new StoredProcedureClose
			{
				session_id = GetSessionId(PROCEDURE_SESSION_NAME),
				step_id = stepNum,
				step_name = anim?.GetStepByUid(stepNum)?.name,
				completion_percentage = progress,
				interactive = false //a scelta
			};
			RemoveSession(PROCEDURE_SESSION_NAME);

			EnqueueAnalytic(storedAnalytics);
		}

		private void ProcedureClose(BaseStoredAnalytics info)
		{
			if (info == null)
			{
				Debug.LogWarning("ProcedureClose called with info null");
				return;
			}

			StoredProcedureClose storedAnalytics = new StoredProcedureClose
			{
				session_id = GetSessionId(PROCEDURE_SESSION_NAME),
			};
			// StoredProcedureClose derives from StoredProcedureProgress, so a close record also
			// matches the second branch.
			if (info is StoredProcedureOpen infoOpen)
			{
				storedAnalytics.step_id = infoOpen.step_id;
				storedAnalytics.step_name = infoOpen.step_name;
				storedAnalytics.completion_percentage = infoOpen.completion_percentage;
				// An open record has no interactive flag, so the close is reported as passive.
				storedAnalytics.interactive = false;
			}
			else if (info is StoredProcedureProgress infoProgress)
			{
				storedAnalytics.step_id = infoProgress.step_id;
				storedAnalytics.step_name = infoProgress.step_name;
				storedAnalytics.completion_percentage = infoProgress.completion_percentage;
				storedAnalytics.interactive = infoProgress.interactive;
			}
			else
			{
				Debug.LogWarning($"ProcedureClose: invalid info type {info}");
				return;
			}

			RemoveSession(PROCEDURE_SESSION_NAME);

			EnqueueAnalytic(storedAnalytics);
		}


		private string analyticsSaveFilePath { get { return Path.Combine(GenericSettings<Configuration>.instance.persistentAppPath, "analytics.xml"); } }

		/// <summary>
		/// Per-session bookkeeping; procedure and scene names are filled only for the procedure
		/// session.
		/// </summary>
		private class SessionInfo
		{
			public string id;
			public string procedure_name;
			public string scene_name;
			public BaseStoredAnalytics lastValues;
			public SessionInfo(string id, string procName = null, string sceneName = null)
			{
				this.id = id;
				this.procedure_name = procName;
				this.scene_name = sceneName;
			}
		}

		public bool IsSending()
		{
			// True while a chain from UploadFirstFromQueue exists, including the wait before a
			// retry; chains from GetUploadAllQueuedCoroutine are not tracked here.
			return uploader != null;
		}

		private void EnqueueAnalytic(BaseStoredAnalytics toSave)
		{
			if (string.IsNullOrEmpty(toSave.session_id))
			{
				Debug.LogWarning("missing session id");
				return;
			}

			analyticsQueue.Enqueue(toSave);

			if (UserManager.instance.offlineMode)
			{
				// The whole queue is rewritten on each offline enqueue, so the fifth offline
				// record writes all five.
				SaveOnPersistent();
			}
			else if (IsAPIavailable())
			{
				// A running chain reaches this record through OnUploaderSuccess, so starting a
				// second chain would upload the head twice.
				if (uploader == null) //if no pending uploading
					UploadFirstFromQueue();
			}
		}

		private void OnUploaderSuccess()
		{
			// The finished chain uploaded the record returned by Peek, which is still the head, so
			// this removes exactly that record.
			analyticsQueue.Dequeue();

			if (analyticsQueue.Any())
				UploadFirstFromQueue();
			else
			{
				uploader = null;

				if (File.Exists(analyticsSaveFilePath))
					File.Delete(analyticsSaveFilePath);
			}
		}


		private const float UPLOAD_RETRY_DELAY_SECONDS = 300f;

		private void OnUploadFailureEvent(int errorCode, string errorMsg)
		{
			uploader = null;
			Debug.LogError($"Analytics Upload failed: {errorCode} {errorMsg}");

			// The failed record stays at the head and is retried after 300 seconds, so a lasting
			// failure retries every five minutes.
			UploadFirstFromQueue(AnalyticsManager.UPLOAD_RETRY_DELAY_SECONDS);
		}


		MultiCoroutine uploader;


		private void UploadFirstFromQueue(float delay = 0f)
		{
			try
			{
				// Delay, login and upload of the head run as one serial chain; Peek on an empty
				// queue throws and lands in the catch.
				uploader = new SerialCoroutine();

				if (delay > 0f)
					uploader.AddChildCoroutine(new DelegateCoroutine(null, delay));

				uploader.AddChildCoroutine(new LoginRequest(""));
				var upload = analyticsQueue.Peek().GetUploader();
				uploader.AddChildCoroutine(upload);
				uploader.successEvent += OnUploaderSuccess;
				uploader.failureEvent += OnUploadFailureEvent;
				uploader.Run(true);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				// An exception thrown while building an undelayed chain goes down the failure path
				// too, so a retry is still scheduled. A delayed chain that throws is not retried.
				if (delay > 0f)
					uploader = null;
				else
					OnUploadFailureEvent(-1, e.Message);
			}
		}


		/// <summary>
		/// Succeeds once IsSending turns false, so it keeps waiting through a retry delay.
		/// </summary>
		public class WaitForAnalyticSend : BaseCoroutine
		{
			public override System.Collections.IEnumerator MainCoroutine()
			{
				yield return new WaitUntil(() => { return !instance.IsSending(); });
				CallCompletedWithSuccess();
			}
		}

		private bool eventRegistered = false;

		public BaseCoroutine GetUploadAllQueuedCoroutine()
		{
			SerialCoroutine ret = new SerialCoroutine();
			ret.AddChildCoroutine(new LoginRequest(""));
			// Iterates a snapshot; each record's success dequeues one head record, keeping the
			// queue in step with the uploads that remain as long as they succeed in queue order.
			foreach (var toSave in analyticsQueue.ToList())
			{
				var uploader = toSave.GetUploader();
				uploader.successEvent += SingleUploaderSuccessEvent;
				ret.AddChildCoroutine(uploader);
			}
			ret.successEvent += OnUploadAllSuccess;
			ret.failureEvent += OnUploadAllFailureEvent;
			return ret;
		}


		private void SingleUploaderSuccessEvent()
		{
			analyticsQueue.Dequeue();
		}

		private void OnUploadAllSuccess()
		{
			// Records not uploaded stay saved; with none left the file is removed.
			if (analyticsQueue.Any())
				SaveOnPersistent();
			else if (File.Exists(analyticsSaveFilePath))
				File.Delete(analyticsSaveFilePath);
		}


		private void OnUploadAllFailureEvent(int errorCode, string errorMsg)
		{
			// Records uploaded before the failure were already dequeued, so only the remainder is
			// written.
			Debug.LogError($"Analytics Upload failed: {errorCode} {errorMsg}");
			SaveOnPersistent();
		}


		private void OnConnectionChange()
		{
			// Going offline saves the queue to disk. Coming online resumes uploading from memory;
			// the file is deleted once nothing is pending.
			if (UserManager.instance.offlineMode)
				SaveOnPersistent();
			else
			{
				// File.Delete does not throw when the file is absent, so this runs even if nothing
				// was saved.
				if (!analyticsQueue.Any())
					File.Delete(analyticsSaveFilePath);
				if (analyticsQueue.Any() && uploader == null)
					UploadFirstFromQueue();
			}
		}

		private void OnDestroy()
		{
			// Clearing the flag lets a later ReadStoredData subscribe again.
			ConnectionManager.onConnectionChange -= OnConnectionChange;
			eventRegistered = false;
		}



		public bool IsPendingAnlyticsAvailable()
		{
			return File.Exists(analyticsSaveFilePath);
		}

		public void ReadStoredData()
		{
			// The flag keeps repeated calls from subscribing the handler more than once.
			if (!eventRegistered)
			{
				ConnectionManager.onConnectionChange += OnConnectionChange;
				eventRegistered = true;
			}

			if (!File.Exists(analyticsSaveFilePath)) return;

			try
			{
				string xml = File.ReadAllText(analyticsSaveFilePath);
				// Deserialize replaces the in-memory queue with the file's contents; on a read or
				// parse error the exception is logged and the queue is left as it was.
				Deserialize(xml);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

		}

		private void SaveOnPersistent()
		{
			try
			{
				var xml = Serialize();
				// Overwrites the file with the whole queue; write errors are logged and the queue
				// stays in memory.
				File.WriteAllText(analyticsSaveFilePath, xml);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}


		private string Serialize(bool indent = false)
		{
			var data = new SerializableAnalyticsList
			{
				analytics = analyticsQueue.ToList()
			};
			return XmlSerialize<SerializableAnalyticsList>.Serialize(data, indent, GetXmlOverrides());
		}


		private void Deserialize(string xml)
		{
			SerializableAnalyticsList data = XmlSerialize<SerializableAnalyticsList>.Deserialize(xml, GetXmlOverrides());
			data.AdjustVersion();
			analyticsQueue = new Queue<BaseStoredAnalytics>(data.analytics);
		}


		private static XmlAttributeOverrides GetXmlOverrides()
		{
			lock (lockHandle)
			{
				// Checked inside the lock so concurrent first calls build the overrides only once.
				if (xmlOverrides != null) return xmlOverrides;

				xmlOverrides = new XmlAttributeOverrides();

				// Each concrete record type gets an XmlElement entry on the analytics member so
				// subclasses are written and read by their type name; this override replaces the
				// field's own XmlArray attributes.
				var types = BaseStoredAnalytics.GetDerivedTypes();
				var attr = new XmlAttributes();
				foreach (var type in types)
					attr.XmlElements.Add(new XmlElementAttribute(type));

				xmlOverrides.Add(typeof(SerializableAnalyticsList), "analytics", attr);
			}

			return xmlOverrides;
		}
	}
}
