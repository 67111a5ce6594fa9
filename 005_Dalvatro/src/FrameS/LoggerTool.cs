/*
 * Manages developer log files on disk and asks the user whether to upload crash logs. Init runs
 * once per process. It loads the pending-upload list from PlayerPrefs, renames the last run's log
 * with a crash prefix when that run recorded errors, and deletes one log when more than ten exist.
 * The static list and its authorization state are shared by the panel's open coroutine, the upload
 * coroutine and the popup callbacks, and every change is saved back to PlayerPrefs as JSON. When
 * the panel opens with pending files, a choice popup is shown, and a yes answer starts
 * SendLogsCoroutine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace FrameS
{
	public class LoggerTool : AbstractAsyncBehaviourPanel
	{
		/// <summary>
		/// This is an upper bound on the number of .log files kept. ClearOldLogs deletes at most
		/// one file per Init, so more than one extra file can remain.
		/// </summary>
		private const int MAX_LOG_NUMBER = 10;
		/// <summary>
		/// PlayerPrefs key under which the pending list and its authorization state are stored as
		/// JSON.
		/// </summary>
		public const string LOGGER_LIST_TO_SEND_SERVER_SAVEKEY = "ListLogToSendServer";
		public const string CRASH_LOG_PREFIX = "CrashLog_";
		/// <summary>
		/// Timestamp format of older log names, tried when the format from the current settings
		/// does not parse.
		/// </summary>
		private const string OLD_LOG_DATE_TIME_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";

		private enum AutorizationState
		{
			NeedAskUser,
			Denied,
			Given
		}

		[Serializable]
		private struct ListLogToSendServer
		{
			public AutorizationState AutorizationGiven;
			public List<string> Filenames;
		}

		/// <summary>
		/// Shared by every static method and by SendLogsCoroutine. Init loads it, so Init must run
		/// before anything reads Filenames.
		/// </summary>
		private static ListLogToSendServer listLogToSendServer;
		/// <summary>
		/// Customer name sent with each upload. It is cleared when an upload fails, so the next
		/// attempt looks it up or asks for it again.
		/// </summary>
		private static string clientOfflineName = "";
		private static bool initDone = false;

		public static void Init()
		{
			Debug.Log($"LoggerTool.Init done={initDone}");
			// Later calls return at once, so the list load, the crash rename and the cleanup
			// happen only once per process.
			if (initDone) return;
			initDone = true;
			InizializeListOfFileToSendToServer();

			ManageCrashLog();

			ClearOldLogs();
		}

		/// <summary>
		/// Turns a log filename into a display date. The extension and crash prefix are stripped,
		/// and the rest is parsed with the configured format, then with the old one. If both fail,
		/// timestamp keeps DateTime's default and the result shows 01/01/0001 00:00. The slash in
		/// the output format becomes the current culture's date separator.
		/// </summary>
		public static string PrettyFormatFilename(string filename)
		{
			string name = Path.GetFileNameWithoutExtension(filename);
			name = name.Replace(CRASH_LOG_PREFIX, "");

			DateTime timestamp;
			if (!DateTime.TryParseExact(name, Dorlenia.GenericSettings<LogSettings>.instance.timestampFormat, null, System.Globalization.DateTimeStyles.None, out timestamp))
			{
				// try format used in the past
				DateTime.TryParseExact(name, OLD_LOG_DATE_TIME_FORMAT, null, System.Globalization.DateTimeStyles.None, out timestamp);
			}
			name = timestamp.ToString("dd/MM/yyyy HH:mm");
			return name;
		}

		/// <summary>
		/// Runs only when the developer log flagged that the last run must be sent; the urgent flag
		/// is logged but does not change the path taken. The last run's file is renamed in place
		/// with the crash prefix. It joins the pending list only when automatic sending is enabled
		/// in settings.
		/// </summary>
		public static void ManageCrashLog()
		{
			bool isCrash = DeveloperLog.urgentLogMustBeSent;
			bool hasErrors = DeveloperLog.logMustBeSent;
			Debug.Log($"ManageCrashLog hasErrors={hasErrors} isCrash={isCrash}");
			if (!hasErrors) return;

			// get last disk log name
			string currentFilename = DeveloperLog.GetLastExecutionFilename();
			// build old log filepath and new log filepath
			string oldFilepath = Path.Combine(DeveloperLog.logFolderPath, currentFilename);
			string crashFilename = CRASH_LOG_PREFIX + currentFilename;
			string filepath = Path.Combine(DeveloperLog.logFolderPath, crashFilename);

			File.Move(oldFilepath, filepath);

			if (GenericSettings<Dalvatro_AppSettings>.instance.sendCrashLogAutomatically)
			{
				AddToListAndSave(crashFilename);
			}
		}

		private static void InizializeListOfFileToSendToServer()
		{
			string serializedList = PlayerPrefs.GetString(LOGGER_LIST_TO_SEND_SERVER_SAVEKEY, "");
			// An empty or whitespace value starts a fresh list that needs the user's answer, and
			// saves it at once so the key exists on later runs.
			if (string.IsNullOrWhiteSpace(serializedList))
			{
				listLogToSendServer = new ListLogToSendServer
				{
					AutorizationGiven = AutorizationState.NeedAskUser,
					Filenames = new List<string>()
				};

				SaveListToSend();
			}
			else
			{
				listLogToSendServer = JsonUtility.FromJson<ListLogToSendServer>(serializedList);
			}
		}

		/// <summary>
		/// Adding any file resets authorization to NeedAskUser, so an earlier yes or no does not
		/// cover the new log.
		/// </summary>
		private static void AddToListAndSave(string filename)
		{
			listLogToSendServer.Filenames.Add(filename);
			listLogToSendServer.AutorizationGiven = AutorizationState.NeedAskUser;
			SaveListToSend();
		}

		private static void SaveListToSend()
		{
			string storedString = JsonUtility.ToJson(listLogToSendServer);
			PlayerPrefs.SetString(LOGGER_LIST_TO_SEND_SERVER_SAVEKEY, storedString);
		}

		/// <summary>
		/// Returns null when nothing is pending or automatic sending is off. Otherwise it builds a
		/// serial chain: a step that opens the popup, then a switch on the popup result. The switch
		/// runs SendLogsCoroutine only for yes, and any other result runs nothing.
		/// </summary>
		public override Dorlenia.CoroutineInterface GetOpenIfNeededCoroutine()
		{
			if (listLogToSendServer.Filenames.Count > 0 && GenericSettings<Dalvatro_AppSettings>.instance.sendCrashLogAutomatically)
			{
				SerialCoroutine serialCoroutine = new SerialCoroutine();

				var delayedAsk = new DelegateCoroutine(()=> {
					// When offline, an alert replaces the question and no denial handler is
					// attached.
					if(LazyCreateSingleton<UserManager>.instance.offlineMode)
					{
						PopupManager.mainPopup.Open("ERROR_SEND_CRASHLOG_OFFLINE", PopupManager.PopupType.alert);
						return;
					}
					// The no handler is attached before the popup opens, so a no answer drops the
					// newest pending file and records the denial.
					PopupManager.mainPopup.noAction += DeniedAutosending;
					PopupManager.mainPopup.Open("CRASHLOGSENDER_MESSAGE", PopupManager.PopupType.choice);
				});

				serialCoroutine.AddChildCoroutine(delayedAsk);
				var condition = new WaitPopupResultCoroutine();
				SwitchCoroutine<PopupManager.PopupEventType> conditionCoroutine = new SwitchCoroutine<PopupManager.PopupEventType>();
				conditionCoroutine.SetConditionCoroutine(condition, 0.1f);
				conditionCoroutine.AddCaseCoroutine(PopupManager.PopupEventType.yes, new SendLogsCoroutine());
				conditionCoroutine.AddDefaultCoroutine(null);
				serialCoroutine.AddChildCoroutine(conditionCoroutine);
				return serialCoroutine;
			}

			return null;
		}

		/// <summary>
		/// Uploads every pending log that still exists on disk, with one child uploader per file,
		/// after making sure a customer name is known. Authorization is saved as given before any
		/// upload starts.
		/// </summary>
		private class SendLogsCoroutine : SerialCoroutine
		{
			protected override void DelayedInit()
			{
				base.DelayedInit();

				listLogToSendServer.AutorizationGiven = AutorizationState.Given;
				SaveListToSend();

				User savedUser = LazyCreateSingleton<UserManager>.instance.DecryptUser();
				// A populated saved user supplies the customer name, and it replaces any earlier
				// value.
				if (savedUser.IsPopulated())
				{
					clientOfflineName = savedUser.customerName;
				}

				// With no name, an input popup asks for one. The coroutine waits for it to close,
				// then runs a fresh SendLogsCoroutine as a child, which repeats these checks with
				// the typed name.
				if (string.IsNullOrWhiteSpace(clientOfflineName))
				{
					PopupManager.mainPopup.inputFieldCanBeEmpty = false;
					PopupManager.mainPopup.okAction += () =>
					{
						clientOfflineName = PopupManager.mainPopup.getInputFieldValue();
					};
					PopupManager.mainPopup.Open("INSERT_CLIENT_NAME_LOG", PopupManager.PopupType.input);
					AddChildCoroutine(new WaitPopupClose());
					// the uploads are built once the name is given
					AddChildCoroutine(new SendLogsCoroutine());
					return;
				}

				if (!LogFileUploader.IsAPIavailable())
				{
					//No API available
					//Warning only otherwise you ruin the app and maybe the tablet at the client
					//and you annihilate also all the existing troubleshooting done by hand from the client
					//besides server check it's quite unfair to horizontal production because
					//the error could appear again while others machine are OK.
					AddChildCoroutine(new DelegateCoroutine(() =>
					{
						PopupManager.mainPopup.Open("ERROR_API_VERSION", PopupManager.PopupType.alert);
					}));
					AddChildCoroutine(new WaitPopupClose());
					return;
				}
				else
				{
					AddChildCoroutine(new DelegateCoroutine(() =>
					{
						PopupManager.mainPopup.Open("SENDING_LOG_TO_SERVER", PopupManager.PopupType.progress);
						// The progress popup reads this coroutine's progress, which covers all the
						// uploads queued below.
						PopupManager.mainPopup.setPercentageProvider(this);
					}));
				}

				List<string> filesToRemove = new List<string>();
				foreach (string curFileName in listLogToSendServer.Filenames)
				{
					string fileToSend = System.IO.Path.Combine(Dorlenia.DeveloperLog.logFolderPath, curFileName);
					if (File.Exists(fileToSend))
					{
						// Each success handler removes its own filename and saves, so after a
						// partial failure only the unsent files stay pending.
						string curFile = curFileName;
						var uploader = new LogFileUploader(fileToSend, clientOfflineName);
						uploader.successEvent += () =>
						{
							listLogToSendServer.Filenames.Remove(curFile);
							SaveListToSend();
						};
						AddChildCoroutine(uploader);
						continue;
					}
					// Names whose file no longer exists are dropped from the list without an
					// upload.
					filesToRemove.Add(curFileName);
				}
				// Filtering happens after the loop because the list cannot change while it is
				// being enumerated.
				listLogToSendServer.Filenames = listLogToSendServer.Filenames.Except(filesToRemove).ToList();
				SaveListToSend();
			}

			protected override void CompletedWithSuccess()
			{
				base.CompletedWithSuccess();
				PopupManager.mainPopup.Open("LOG_SENDED_TO_SERVER", PopupManager.PopupType.alert);
			}

			/// <summary>
			/// On failure the translated error is shown with carriage returns removed.
			/// Authorization goes back to NeedAskUser and the customer name is cleared, so the next
			/// attempt asks again.
			/// </summary>
			protected override void CompletedWithFailure(int errorCode, string errorMsg)
			{
				base.CompletedWithFailure(errorCode, errorMsg);
				string errorF = TextManager.Translate("ERROR_SENDING_LOG") + TextManager.Translate(errorMsg);
				errorF = errorF.Replace("\r", string.Empty);
				PopupManager.mainPopup.Open(errorF, PopupManager.PopupType.alert);
				listLogToSendServer.AutorizationGiven = AutorizationState.NeedAskUser;
				clientOfflineName = "";
				SaveListToSend();
			}
		}

		/// <summary>
		/// Removes only the last filename, which is the one AddToListAndSave appended most
		/// recently, and records the denial.
		/// </summary>
		static void DeniedAutosending()
		{
			listLogToSendServer.Filenames.RemoveAt(listLogToSendServer.Filenames.Count - 1);
			listLogToSendServer.AutorizationGiven = AutorizationState.Denied;
			SaveListToSend();
		}

		/// <summary>
		/// Deletes one file when more than ten .log files exist. It deletes the first path after
		/// sorting with the crash prefix removed, so crash logs and plain logs sort together by the
		/// rest of the path. Example: eleven logs leave ten, but thirteen logs leave twelve.
		/// </summary>
		private static void ClearOldLogs()
		{
			if (!Directory.Exists(DeveloperLog.logFolderPath))
			{
				return;
			}
			string[] oldLogList = System.IO.Directory.GetFiles(DeveloperLog.logFolderPath, "*.log");
			if (oldLogList.Length > MAX_LOG_NUMBER)
			{
				File.Delete(
					oldLogList.OrderBy(x => x.Replace(CRASH_LOG_PREFIX, "")).ToArray()[0]);
			}
		}
	}
}
