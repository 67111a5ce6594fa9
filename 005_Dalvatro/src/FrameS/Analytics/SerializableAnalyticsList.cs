/*
 * Defines the records that AnalyticsManager queues and saves, the XML container that holds them
 * with a format version, and the upload coroutines built from them. Every record stamps the
 * logged-in user's key and the current Unix time when constructed and carries a session id.
 * GetUploader turns a record into the matching request coroutine, which adds the record's fields
 * to the request. Procedure open records extend session-start records and procedure close records
 * extend progress records, so their uploaders share field-adding constructors along the same
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Dalvatro;
using Dorlenia;


namespace FrameS.Analytics
{
	public class SerializableAnalyticsList
	{
		/// <summary>
		/// Deserialization overwrites this only when the XML has a version element, so a file
		/// without one reads as the current version.
		/// </summary>
		public string version = CURRENT_VERSION;

		[XmlArray("analytics"), XmlArrayItem("BaseStoredAnalytics")]
		public List<BaseStoredAnalytics> analytics = new List<BaseStoredAnalytics>();

		public void AdjustVersion()
		{
			// A malformed version string throws here; ReadStoredData catches and logs it, leaving
			// the queue unloaded.
			var xmlVersion = new Version(this.version);
			var currentVersion = new Version(CURRENT_VERSION);

			if (xmlVersion < currentVersion)
			{
				//nothing for now
			}
		}


		static readonly string CURRENT_VERSION = "0.1.0";
	}


	public abstract class BaseStoredAnalytics
	{
		public BaseStoredAnalytics()
		{
			// Throws when no user is logged in. XmlSerializer also runs this constructor when
			// loading, and the stored userKey and timestamp then overwrite these values.
			User user = UserManager.instance.loggedUser;
			this.userKey = user.userkey;
			this.timestamp = TimeUtility.DateTimeToUnixTimeStamp(DateTime.Now);
		}

		public abstract CoroutineInterface GetUploader();

		public string userKey;
		public ulong timestamp;
		public string session_id;

		public static Type[] GetDerivedTypes()
		{
			// Finds direct and indirect subclasses, but only in the assembly containing this code;
			// record types defined elsewhere get no XML mapping.
			return System.Reflection.Assembly.GetExecutingAssembly().GetTypes()
				.Where(type => type.IsSubclassOf(typeof(BaseStoredAnalytics))).ToArray();
		}
	}


	/// <summary>
	/// Extending StoredOpenSession gives it session_name and routes its upload through a
	/// session-start subclass with procedure fields added.
	/// </summary>
	public class StoredProcedureOpen : StoredOpenSession
	{
		public override CoroutineInterface GetUploader()
		{
			return new AnalyticsProcedureOpen(this);
		}


		public string procedure_name;
		public string scene_name;
		public int step_id;
		public string step_name;
		public float completion_percentage;
	}


	public class AnalyticsProcedureOpen : AnalyticsSessionStart
	{
		private static readonly string API_NAME = "procedure-opened";

		public AnalyticsProcedureOpen(StoredProcedureOpen storedAnalytics)
			: base(API_NAME, storedAnalytics)
		{
			request.addField("procedure_name", storedAnalytics.procedure_name);
			request.addField("scene_name", storedAnalytics.scene_name);
			request.addField("step_id", storedAnalytics.step_id.ToString());
			// A missing step name is sent as "unnamed step".
			request.addField("step_name", storedAnalytics.step_name ?? "unnamed step");
			// Completion is sent as a whole percent: 0.456 becomes 45.6 and rounds to 46.
			request.addField("completion_percentage", Mathf.RoundToInt(storedAnalytics.completion_percentage*100f).ToString());
		}
	}

	public class StoredProcedureProgress : BaseStoredAnalytics
	{
		public override CoroutineInterface GetUploader()
		{
			return new AnalyticsProcedureProgress(this);
		}

		public int step_id;
		public string step_name;
		public float completion_percentage;
		public bool interactive;
	}

	public class AnalyticsProcedureProgress : AnalyticsProcedureCommon
	{
		public AnalyticsProcedureProgress(StoredProcedureProgress storedAnalytics)
			: base("procedure-progress", storedAnalytics)
		{
		}
	}

	/// <summary>
	/// Same fields as a progress record; only the upload endpoint differs.
	/// </summary>
	public class StoredProcedureClose : StoredProcedureProgress
	{
		public override CoroutineInterface GetUploader()
		{
			return new AnalyticsProcedureClose(this);
		}
	}

	public class AnalyticsProcedureClose : AnalyticsProcedureCommon
	{
		public AnalyticsProcedureClose(StoredProcedureProgress storedAnalytics)
			: base("procedure-closed", storedAnalytics)
		{
		}
	}



	public abstract class AnalyticsProcedureCommon : AnalyticsBaseCoroutine
	{
		public AnalyticsProcedureCommon(string apiName, StoredProcedureProgress storedAnalytics)
			: base(apiName, storedAnalytics)
		{
			request.addField("step_id", storedAnalytics.step_id.ToString());
			request.addField("step_name", storedAnalytics.step_name ?? "unnamed step");
			request.addField("completion_percentage", Mathf.RoundToInt(storedAnalytics.completion_percentage * 100f).ToString());
			// The flag goes out as text, "interactive" or "passive".
			request.addField("interactive", storedAnalytics.interactive ? "interactive" : "passive");
		}
	}


	public class StoredOpenSession : BaseStoredAnalytics
	{
		public override CoroutineInterface GetUploader()
		{
			return new AnalyticsSessionStart(this);
		}

		public string session_name;
	}


	public class AnalyticsSessionStart : AnalyticsBaseCoroutine, CoroutineProvider<SessionDescriptor>
	{
		private static readonly string API_NAME = "session-started";

		public AnalyticsSessionStart(StoredOpenSession storedAnalytics)
			: base(API_NAME, storedAnalytics)
		{
			request.addField("type", storedAnalytics.session_name);
		}

		protected AnalyticsSessionStart(string apiName, StoredOpenSession storedAnalytics)
			: base(apiName, storedAnalytics)
		{
			request.addField("type", storedAnalytics.session_name);
		}

		/// <summary>
		/// Null until ProcessResponse has parsed a reply, and again after FreeContent.
		/// </summary>
		SessionDescriptor sessionStartedResponse;

		public SessionDescriptor GetContent()
		{
			return sessionStartedResponse;
		}

		protected override void ProcessResponse(string jsonString)
		{
			// The base class handles the response before it is parsed into the descriptor.
			base.ProcessResponse(jsonString);
			sessionStartedResponse = JsonUtility.FromJson<SessionDescriptor>(jsonString);
		}

		public void FreeContent()
		{
			sessionStartedResponse = null;
		}
	}


	public class StoredCloseSession : BaseStoredAnalytics
	{
		public override CoroutineInterface GetUploader()
		{
			return new AnalyticsSessionEnd(this);
		}
		public string session_name;
	}


	/// <summary>
	/// Adds no fields of its own; the stored session_name is not sent.
	/// </summary>
	public class AnalyticsSessionEnd : AnalyticsBaseCoroutine
	{
		private static readonly string API_NAME = "session-ended";

		public AnalyticsSessionEnd(StoredCloseSession storedAnalytics)
			: base(API_NAME, storedAnalytics)
		{
		}
	}

}
