/*
 * Closes the parent panel when one is assigned, then opens the child panel.
 */
using UnityEngine;

namespace FrameS
{
	public class ChildPanelOpener : MonoBehaviour
	{
		[SerializeField] private AbstractPanel parentPanel;
		[SerializeField] private AbstractPanel childPanel;

		public void Open()
		{
			if (parentPanel != null)
			{
				parentPanel.Close();
			}

			childPanel.Open();
		}
	}
}
