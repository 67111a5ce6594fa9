/*
 * Shows the selected procedure's name and description. On Start it reads both from StatusHolder's
 * selected procedure, passes them to an editor top bar and a name panel when those instances
 * exist, and fills the description text. The description panel is hidden by each refresh and
 * switched by ToggleProcedureDescription, which keeps the top bar's dropdown label in step with
 * it.
 */
using UnityEngine;
using Dorlenia;
using TMPro;

namespace Dalvatro
{
	public class ProcedureCaptionUI : MonoBehaviour
	{
		public GameObject procedureDescriptionPanel;
		public TMP_Text procedureDescriptionText;

		private void Start()
		{
			RefreshCaptionUI();
		}

		public void RefreshCaptionUI()
		{
			RefreshCaptionUI(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.displayName, LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.description);
		}

		public void RefreshCaptionUI(string displayName, string desc)
		{
			// Hiding first means ChangeDropdownLabel below always receives false after a refresh.
			procedureDescriptionPanel.SetActive(false);

			if(SingleAccessPoint<EditorTopbar>.instanceIsValid)
			{
				SingleAccessPoint<EditorTopbar>.instance.SetProcedureName(displayName);
				SingleAccessPoint<EditorTopbar>.instance.SetDraftVisibility(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.draft);
				SingleAccessPoint<EditorTopbar>.instance.ChangeDropdownLabel(procedureDescriptionPanel.activeInHierarchy);
			}

			if(SingleAccessPoint<ProcedureNamePanel>.instanceIsValid)
			{
				SingleAccessPoint<ProcedureNamePanel>.instance.SetTitle(displayName);
				SingleAccessPoint<ProcedureNamePanel>.instance.SetDescriptionButton(!string.IsNullOrEmpty(desc));
			}

			// A null or empty description disables the description button and shows the translated
			// NO_INFO text.
			if(string.IsNullOrEmpty(desc))
			{
				procedureDescriptionText.text = TextManager.Translate("NO_INFO");
			}
			else
			{
				procedureDescriptionText.text = desc;
			}
		}

		public void ToggleProcedureDescription()
		{
			procedureDescriptionPanel.SetActive(!procedureDescriptionPanel.activeInHierarchy);

			if(SingleAccessPoint<EditorTopbar>.instanceIsValid)
			{
				SingleAccessPoint<EditorTopbar>.instance.ChangeDropdownLabel(procedureDescriptionPanel.activeInHierarchy);
			}
		}
	}
}
