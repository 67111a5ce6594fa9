/*
 * Media panel for PDF files that runs the base Init and logs an error.
 */
using UnityEngine;

namespace FrameS
{
	public class Pdf3D : Multimedia3D
	{
		public override void Init(MultimediaManager.MultimediaData data)
		{
			base.Init(data);
			Debug.LogError("PDF shared panel not yet implemented");
		}
	}
}
