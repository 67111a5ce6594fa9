/*
 * Classifies file names by their lowercased extension against fixed lists for video, image and
 * PDF; .mp3 and .m4a count as video. GetValidExtensions returns the shared static lists for single
 * types, so a caller that changes one changes it for every later call.
 */
using System.Collections.Generic;
using System.IO;

namespace Dalvatro
{
	public class MultimediaTypeUtils
	{
		private static readonly List<string> videoFileExtensions = new List<string>() { ".mpg", ".mp4", ".avi", ".mp3", ".m4a"  };
		private static readonly List<string> imageFileExtensions = new List<string>() { ".png", ".jpg" , ".jpeg" , ".jpe" , ".jfif", ".jfi", ".jif" };
		private static readonly List<string> pdfFileExtensions   = new List<string>() { ".pdf" };

		public static bool IsFileOfType(string fileNameWithExt, MultimediaType type)
		{
			// Matching ignores case: "PHOTO.JPG" gives ".jpg", so IMAGE returns true. ALL and any
			// other type log an error and return false.
			string extension = Path.GetExtension(fileNameWithExt).ToLowerInvariant();
			switch (type)
			{
				case MultimediaType.IMAGE:
					return imageFileExtensions.Contains(extension);
				case MultimediaType.VIDEO:
					return videoFileExtensions.Contains(extension);
				case MultimediaType.PDF:
					return pdfFileExtensions.Contains(extension);
				default:
					UnityEngine.Debug.LogError("Type of extension not found or implemented: " + extension);
					return false;
			}
		}

        /// <summary>
        /// Checks video, then image, then PDF; an unknown extension such as ".txt" logs a warning
        /// and returns ALL.
        /// </summary>
        public static MultimediaType GetType(string fileNameWithExt)
		{
			string extension = Path.GetExtension(fileNameWithExt).ToLowerInvariant();
			if (videoFileExtensions.Contains(extension))
			{
				return MultimediaType.VIDEO;
			}
			if (imageFileExtensions.Contains(extension))
			{
				return MultimediaType.IMAGE;
			}
			if (pdfFileExtensions.Contains(extension))
			{
				return MultimediaType.PDF;
			}
			UnityEngine.Debug.LogWarning("Cannot get type of extension, type not found or implemented: " + extension);
			return MultimediaType.ALL;
		}

		public static List<string> GetValidExtensions(MultimediaType type)
        {
			switch (type)
			{
				case MultimediaType.IMAGE:
					return imageFileExtensions;
				case MultimediaType.VIDEO:
					return videoFileExtensions;
				// ALL returns a new list with the image and video extensions only, without PDF.
				case MultimediaType.ALL:
					var list = new List<string>(imageFileExtensions);
					list.AddRange(videoFileExtensions);
					return list;
				case MultimediaType.PDF:
					return pdfFileExtensions;
				default:
					UnityEngine.Debug.LogWarning("Unsupported type " + type);
					return new List<string>();
			}
		}

	}
}
