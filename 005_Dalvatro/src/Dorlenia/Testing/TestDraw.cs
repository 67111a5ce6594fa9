/*
 * Three debug components fill a point-filtered Texture2D with colors computed per pixel and show
 * it on the RawImage of their GameObject: a hue strip, a color-temperature strip, and a
 * saturation/brightness square for one hue. The square also redraws after start whenever its hue
 * field changes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using Dorlenia.ExtendColors;

namespace Dorlenia.Testing
{
	[Obsolete("Debug only, dont use in production code, it is SLOW")]
	public class TestDrawHue : MonoBehaviour
	{
		[TextureSize]
		public int resolution = 1024;

		Texture2D tex;
		void Start()
		{
			tex = new Texture2D(resolution, 1); //not greyscale since we are testing color conversion
			tex.filterMode = FilterMode.Point;

			Color[] cols = new Color[resolution];

			for (int x = 0; x < resolution; x++)
			{
				// Dividing by resolution - 1 makes f run from 0 to 1 inclusive, so with 1024
				// pixels x = 1023 gives exactly 1.
				float f = x / (resolution - 1f);

				var ours = new HSBColor(f, 1, 1);
				cols[x] = ours.ToColor();
			}

			tex.SetPixels(cols);
			tex.Apply();
			GetComponent<RawImage>().texture = tex;
		}
	}

	[Obsolete("Debug only, dont use in production code, it is SLOW")]
	public class TestDrawK : MonoBehaviour
	{
		[Space]
		[TextureSize]
		public int resolution = 1024;

		public float minK = 1000f;
		public float maxK = 15000f;

		Texture2D tex;
		void Start()
		{
			tex = new Texture2D(resolution, 1); //not greyscale since we are testing color conversion
			tex.filterMode = FilterMode.Point;

			Color[] cols = new Color[resolution];

			for (int x = 0; x < resolution; x++)
			{
				float f = x / (resolution - 1f);

				// With the default range, f = 0.5 gives 1000 + 0.5 × 14000 = 8000 K.
				float temp = (float)Mathf.Lerp(minK, maxK, f);
				cols[x] = ColorExtensions.ColorFromTemperatureK(temp);
			}

			tex.SetPixels(cols);
			tex.Apply();
			GetComponent<RawImage>().texture = tex;
		}
	}

	[Obsolete("Debug only, dont use in production code, it is SLOW")]
	public class TestDrawSaturationBrightness : MonoBehaviour
	{
		[TextureSize]
		public int resolution = 256;
		[Range(0, 1f)] public float hue = 0;
		float oldHue = 0;

		Texture2D tex;
		void Start()
		{
			tex = new Texture2D(resolution, resolution);
			tex.filterMode = FilterMode.Point;

			ApplyHue(hue);
			GetComponent<RawImage>().texture = tex;
		}

		public void ApplyHue(float hue)
		{
			this.hue = hue;
			// Recording the drawn hue lets Update rebuild the texture only after hue changes.
			oldHue = hue;
			Color[] cols = new Color[resolution * resolution];
			int pxI = 0;
			// Rows carry brightness and columns saturation; pxI advances row by row, the order
			// SetPixels reads.
			for (int y = 0; y < resolution; y++)
			{
				float val = y / (resolution - 1f);
				for (int x = 0; x < resolution; x++)
				{
					float sat = x / (resolution - 1f);
					var ours = new HSBColor(hue, sat, val);
					cols[pxI] = ours.ToColor();
					pxI++;
				}
			}
			tex.SetPixels(cols);
			tex.Apply();
		}

		void Update()
		{
			if (hue != oldHue)
			{
				ApplyHue(hue);
			}
		}
	}
}
