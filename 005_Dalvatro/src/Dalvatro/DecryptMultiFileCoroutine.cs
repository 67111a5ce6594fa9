/*
 * Decrypts files from the shared folder into the temporary shared folder, running up to
 * numParallelHTTP decryptions at once. The file names come either from a list or from a provider
 * that is read in DelayedInit, so its content can be produced later. Image files and names with no
 * file under sharedPath are skipped.
 */
using FrameS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
	public class DecryptMultiFileCoroutine : ParallelCoroutine
	{
		private IEnumerable<string> fileNames;
		private ContentProvider<IEnumerable<string>> fileNamesProvider;
		public DecryptMultiFileCoroutine(ContentProvider<IEnumerable<string>> fileNamesProvider, int numParallelHTTP = 4) : base(numParallelHTTP)
		{
			this.fileNamesProvider = fileNamesProvider;
		}

		public DecryptMultiFileCoroutine(IEnumerable<string> fileNames = null, int numParallelHTTP = 4) : base(numParallelHTTP)
		{
			this.fileNames = fileNames;
		}

		protected override void DelayedInit()
		{
			base.DelayedInit();

			// When a provider was given, its content replaces any list.
			if (fileNamesProvider != null)
			{
				this.fileNames = fileNamesProvider.GetContent();
			}

			// Names that differ only in case, e.g. "A.mp4" and "a.MP4", queue a single decryption.
			foreach (string cleanName in fileNames.Distinct(new CaseInsensitiveComparer()))
			{
				if (MultimediaTypeUtils.IsFileOfType(cleanName, MultimediaType.IMAGE))
				{
					// NOTE: no encryption available for IMAGE METADATA!
					continue;
				}
				string encryptedFilePath = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, cleanName);
				string decryptedFilePath = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, cleanName);
				// Each file keeps the same name in both folders; a missing source file is skipped
				// without any error.
				if (File.Exists(encryptedFilePath))
				{
					AddChildCoroutine(new Dorlenia.HTTP.DecryptFileThread(encryptedFilePath, decryptedFilePath));
				}
			}
		}

		public class CaseInsensitiveComparer : IEqualityComparer<string>
		{
			public bool Equals(string x, string y)
			{
				return x.Equals(y, StringComparison.OrdinalIgnoreCase);
			}

			public int GetHashCode(string obj)
			{
				return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
			}
		}

	}
}
