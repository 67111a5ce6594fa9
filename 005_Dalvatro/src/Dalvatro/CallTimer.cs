/*
 * Shows the time elapsed since Awake as MM:SS in a text field, refreshed every frame.
 */
using TMPro;
using UnityEngine;

namespace Dalvatro
{
	public class CallTimer : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI timerText;

		private float startTime;

		private void Awake()
		{
			startTime = Time.time;
		}

		private void Update()
		{
			timerText.text = FormatSeconds(Time.time - startTime);
		}

		private string FormatSeconds(float elapsed)
		{
			// Truncates to hundredths, then splits them: 125.37 s gives 12537, then 2 minutes and
			// (12537 - 12000) / 100 = 5 seconds, shown as 02:05.
			int cent = (int) (elapsed * 100.0f);
			int minutes = cent / 6000;
			int seconds = (cent - minutes * 6000) / 100;

			return string.Format("{0:00}:{1:00}", minutes, seconds);
		}
	}
}
