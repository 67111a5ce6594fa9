/*
 * Creates a new 2D procedure for the currently selected model from a name, and an optional
 * description, typed into an input popup. OnClick (or AutoClick) opens the popup with CheckName as
 * its OK handler. CheckName reads and clears the fields, rejects an empty or already used name,
 * builds a file name and hands off to YesCreate. YesCreate builds a draft procedure with two
 * starting steps and saves it through the procedure uploader. Only when that save reports success
 * does OnSuccessSave register the procedure on the selected model, select it and open the editor.
 */
using System;
using Dorlenia;
using Dorlenia.UI;
using UnityEngine;

namespace Dalvatro
{
	public class CreateProcedureButton : AbstractAutoClick
	{
		public const string GUID_PROCEDURES_POPUP = "ProceduresInputFieldPopup";

		public virtual void OnClick()
		{
			// Removing before adding keeps this button's CheckName subscribed once on the shared
			// popup, so repeated clicks don't make one OK press run it several times.
			PopupManager.GetPopup(GUID_PROCEDURES_POPUP).okAction -= CheckName;
			PopupManager.GetPopup(GUID_PROCEDURES_POPUP).okAction += CheckName;
			PopupManager.GetPopup(GUID_PROCEDURES_POPUP).Open("POPUP_PROCEDURE_NAME", PopupManager.PopupType.input, false, true);
		}

		protected virtual void CheckName()
		{
			PopupInstance modal = PopupManager.GetPopup(GUID_PROCEDURES_POPUP);
			string newName = modal.getInputFieldValue();
			// The fields are cleared before validation, so the popup is empty the next time it
			// opens, even when the name is rejected below.
			modal.SetInputFieldValue(string.Empty);
			
			string newDescription = string.Empty;
			SecondInputFieldPopup secondModal = modal.GetComponent<SecondInputFieldPopup>();
			if(secondModal != null)
			{
				newDescription = secondModal.GetSecondInputFieldValue();
				secondModal.SetSecondInputFieldValue(string.Empty);
			}
			
			if(string.IsNullOrEmpty(newName))
			{
				PopupManager.mainPopup.Open("ERROR_PROCEDURE_NAME_EMPTY", PopupManager.PopupType.alert);
				return;
			}

			// The match is an exact, case-sensitive comparison against the display names of the
			// selected model's existing procedures.
			if(LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos.Exists(x => x.displayName == newName))
			{
				PopupManager.mainPopup.Open("ERROR_PROCEDURE_NAME_ALREADY_USED", PopupManager.PopupType.alert);
				return;
			}

			// Model file name, cleaned procedure name with spaces turned into hyphens, and the
			// current Unix timestamp, e.g. model "pump" and name "Oil Change" give
			// "pump_Oil-Change_<timestamp>.xml" when the cleaning leaves those characters alone;
			// the timestamp keeps files from separate creations apart.
			string procedureFileName = LazyCreateSingleton<StatusHolder>.instance.
				selectedModel.fileName + "_" + IOUtility.GetValidFileName(newName, '_').Replace(' ', '-') 
				+ "_" + TimeUtility.DateTimeToUnixTimeStamp(DateTime.Now) +".xml";
			
			YesCreate(newName, procedureFileName, newDescription);
		}

		protected virtual void YesCreate(string newName, string procedureFileName, string newDescription)
		{
			var newDorleniaData = new DorleniaAnimation()
			{
				name = newName,
				description = newDescription,
				draft = true,
				procedureType = ProcedureType.PROC_2D,
				modelGuid = LazyCreateSingleton<StatusHolder>.instance.selectedModel.displayName
			};
			
			// The base step goes in first and "Step 1" is created from it, so every new procedure
			// starts with these two steps in this order.
			DorleniaStep baseStep = newDorleniaData.CreateBaseStep();
			newDorleniaData.steps.Add(baseStep);
			newDorleniaData.steps.Add(newDorleniaData.CreateStep("Step 1", baseStep));

			ProcedureInfo newProcedureInfo = new ProcedureInfo("-2d-procedures-", procedureFileName);
			newProcedureInfo.Init(newDorleniaData);

			ProcedureUtilities.SaveProcedure(SingleAccessPoint<ProcedureManager>.instance.procedureUploader, newProcedureInfo, newDorleniaData, 
				() => 
				{
					OnSuccessSave(newProcedureInfo);
				});
		}

		/// <summary>
		/// Runs only from the save callback, so a failed save leaves the model's list and the
		/// selection untouched.
		/// </summary>
		protected virtual void OnSuccessSave(ProcedureInfo procedureInfo)
		{
			LazyCreateSingleton<StatusHolder>.instance.selectedModel.procedureInfos.Add(procedureInfo);
			LazyCreateSingleton<StatusHolder>.instance.selectedProcedure = procedureInfo;

			Dalvatro_AppSettings.instance.GotoEditor();
		}

		protected virtual void NoCreate()
		{}

		public override void AutoClick()
		{
			OnClick();
		}
	}
}
