/*
 * Turns editor requests into changes on the left step list container, the step inspector, the
 * draft label and the preview layout. When given no step, list updates fall back to the engine's
 * current step. The layout choice moves the video panel between containers based on the commands
 * of the selected step.
 */
using FrameS;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
	public class EditorManagerUI : MonoBehaviour
	{
		public StepInspector stepInspector;

		[SerializeField]
		EditorLeftContainer editorLeftContainer;

		[Header("Step Preview")]
		[SerializeField]
		private Transform videoPanel;
		[SerializeField]
		private Transform imagePanel;
		[SerializeField]
		private Transform messagePanel;

		[Space]
		[SerializeField]
		private Transform multimediaFullScreenContainer;
		[SerializeField]
		private Transform textFullScreenContainer;
		[SerializeField]
		private Transform multimediaWithTitleContainer;
		[SerializeField]
		private Transform textWithMultimediaContainer;

		public void UpdateStepsList(DorleniaStep stepToJumpTo = null)
		{
			if (stepToJumpTo == null) stepToJumpTo = ProcedureManager.instance.engine.curStep;
			editorLeftContainer.ReloadDataWithoutScroll(stepToJumpTo);
		}

		public void RefreshActiveCellView()
		{
			editorLeftContainer.RefreshActiveCellView();
		}

		public void ScrollToShowStep(DorleniaStep step)
		{
			editorLeftContainer.ScrollToShowStep(step);
		}
		/**
	 * View is a Static Flow Layout WindowComponent for a flexible video panel 
	 */
		public void SetView(DorleniaStep step)
		{
			if (step != null)
			{
				// The video panel goes into the titled container only when a step has both a
				// message and a video or image command. In every other case, including a null
				// step, it goes to full screen.
				if (step.commands.Exists(x => x.GetType() == typeof(Show2DMessageCommand)))
				{
					if (step.commands.Exists(x => x.GetType() == typeof(Show2DVideoCommand) || x.GetType() == typeof(Show2DImageCommand)))
					{
						videoPanel.SetParent(multimediaWithTitleContainer);
						return;
					}
				}
			}

			videoPanel.SetParent(multimediaFullScreenContainer);
		}

		public void ShowInspector(bool show, DorleniaStep step = null)
		{
			if (show)
				stepInspector.Open(step);
			else
				stepInspector.Close();
		}

		public void UpdateProcData()
		{
			UpdateProcDraftText();
			editorLeftContainer.UpdateData();
		}

		public void UpdateProcDraftText()
		{
			// The draft label is only updated when a topbar instance exists, using the selected
			// procedure's draft flag.
			if (EditorTopbar.instanceIsValid)
				EditorTopbar.instance.SetDraftVisibility(LazyCreateSingleton<StatusHolder>.instance.selectedProcedure.draft);
		}

	}
}
