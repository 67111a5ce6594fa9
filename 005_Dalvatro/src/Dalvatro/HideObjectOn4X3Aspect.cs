using UnityEngine;

namespace Dalvatro
{
	public class HideObjectOn4X3Aspect : MonoBehaviour
	{
		[SerializeField] GameObject objToHide;

		void OnEnable()
		{
			// Screen.height is assumed to be non-zero.
			var currentAspect = (float)Screen.width / Screen.height;

			//hide obj if aspect ratio is of 4:3 (we assume device and windows screen closed in the device to be the lowest aspect ratio value)
			objToHide.SetActive(currentAspect > 1.35f);
		}
	}
}
