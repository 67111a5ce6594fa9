/*
 * Displays an image received as raw bytes by decoding it into a texture on a RawImage and showing
 * its container; the PDF and video overrides do nothing.
 */
using RemoteAssistance;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvatro
{
	public class MediaManager : BaseMediaManager
	{
		[Header("Show Image")]
		[SerializeField]
		private GameObject imageContainer;

		[SerializeField] private RawImage rawImage;

		protected override void OpenImage(byte[] fileData)
		{
			// 2x2 is only a starting size; LoadImage resizes the texture to the decoded image.
			var texture = new Texture2D(2, 2);
			texture.LoadImage(fileData);
			rawImage.texture = texture;
			imageContainer.SetActive(true);
		}

		protected override void OpenPDF(byte[] fileData)
		{
		}

		protected override void OpenVideo(byte[] fileData)
		{
		}
	}
}
