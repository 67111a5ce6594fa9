using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
	// returns to home selecting previously opened folders

	// this script must be placed in the scene to manage "go to home" button.
	public class GoToHome : MonoBehaviour
	{
		/// <summary>
		/// Returns home with the current selection kept; meant to be hooked to a UI button.
		/// </summary>
		public void GoBack()
		{
			GenericSettings<Dalvatro_AppSettings>.instance.GotoHomeKeepingSelection();
		}
	}
}
