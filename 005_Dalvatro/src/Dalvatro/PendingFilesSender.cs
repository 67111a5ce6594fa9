/*
 * Uploads analytics, checklists and feedback that were queued while offline. SendPendingDataIfAny
 * asks the user through a popup when there is pending data and the user is online; confirming runs
 * SendPendingData. SendPendingData builds one coroutine with a child for each source that has
 * data, ties a progress popup to it and runs it. Success and failure each end in an alert.
 */
using FrameS;
using FrameS.Analytics;
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace Dalvatro
{
	public static class PendingFilesSender
	{	
		public static void SendPendingDataIfAny()
		{
			// Nothing is offered in offline mode, since the uploads need a connection.
			if(IsPendingDataAvailable() && !LazyCreateSingleton<UserManager>.instance.offlineMode)
			{
				PopupManager.GetPopup("SendOfflineDataPopup").okAction += SendPendingData;
				PopupManager.GetPopup("SendOfflineDataPopup").Open(TextManager.Translate("SEND_PENDING_FILES_POPUP_MESSAGE"), PopupManager.PopupType.alert);
			}
		}

		public static bool IsPendingDataAvailable()
		{
			return LazyCreateSingleton<AnalyticsManager>.instance.IsPendingAnlyticsAvailable() || ChecklistManager.IsPendingChecklistAvailable()
				|| LazyCreateSingleton<FeedbackQueue>.instance.IsPendingDataAvailable();
		}

		/// <summary>
		/// Returns null when nothing is pending. Otherwise it adds a child only for each source
		/// that has data, in the order analytics, checklists, feedback, each with its own weight.
		/// </summary>
		public static BaseCoroutine GetSendPendingDataCoroutine()
		{
			if(!IsPendingDataAvailable())
				return null;

			SerialCoroutine coroutine = new SerialCoroutine();
			
			if(LazyCreateSingleton<AnalyticsManager>.instance.IsPendingAnlyticsAvailable())
			{
				coroutine.AddChildCoroutine(LazyCreateSingleton<AnalyticsManager>.instance.
					GetUploadAllQueuedCoroutine().SetWeight(20));
			}
			if(ChecklistManager.IsPendingChecklistAvailable())
			{
				coroutine.AddChildCoroutine(ChecklistManager.
					GetUploadPendingChecklistsCoroutine().SetWeight(80));
			}
			if(LazyCreateSingleton<FeedbackQueue>.instance.IsPendingDataAvailable())
			{
				coroutine.AddChildCoroutine(LazyCreateSingleton<FeedbackQueue>.instance.
					GetUploadAllQueuedCoroutine().SetWeight(5));
			}
			
			return coroutine;
		}
		
		public static void SendPendingData()
		{
			BaseCoroutine coroutine = GetSendPendingDataCoroutine();
			
			// With nothing pending, the success alert is shown directly and no progress popup
			// opens.
			if(coroutine == null)
			{
				UploadSuccessEvent();
				return;
			}	

			PopupManager.mainPopup.Open("SEND_PENDING_FILES", PopupManager.PopupType.progress).setPercentageProvider(coroutine);
			// The handlers are attached before Run, so a result reported during Run is not missed.
			coroutine.successEvent += UploadSuccessEvent;
			coroutine.failureEvent += UploadFailureEvent;

			coroutine.Run();
		}
		
		/// <summary>
		/// Only the message is logged; the error code is not used, and the user sees a generic
		/// error alert.
		/// </summary>
		static void UploadFailureEvent(int errorCode, string errorMsg)
		{
			Debug.LogWarning("failure while uploading pending files: " + errorMsg);
			PopupManager.mainPopup.Open("SEND_PENDING_FILES_ERROR", PopupManager.PopupType.alert);
		}
		
		static void UploadSuccessEvent()
		{
			PopupManager.mainPopup.Open("SEND_PENDING_FILES_SUCCESS", PopupManager.PopupType.alert);
		}

	}
}
