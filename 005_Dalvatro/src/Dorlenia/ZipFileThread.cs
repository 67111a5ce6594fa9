/*
 * Compresses one source file into a new zip archive with a single entry named after the file. The
 * password and compression level are optional. Progress is shared with GetProgress through a lock
 * and set only after the whole copy finishes. Until then, callers see the base class's progress.
 * On failure the archive is deleted and a wrapped exception is thrown. The finally block closes
 * the zip stream together with its underlying file stream.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Dorlenia;

namespace Dorlenia {
	public class ZipFileThread : BaseThread {

		private readonly string destZipFile, srcFile;
		string password;
		/// <summary>
		/// Default only; the constructor always overwrites it.
		/// </summary>
		int compressionLevel = 3;

		float curProgress = 0;
		System.Object lockHandle = new System.Object();

		public ZipFileThread(string destZipFile, string srcFile, int compressionLevel = 3, string password = null) {
			this.destZipFile = destZipFile;
			this.srcFile = srcFile;
			this.password = password;
			this.compressionLevel = compressionLevel;

			lock (lockHandle) {
				curProgress = 0;
			}
		}

		protected override float GetProgress() {
			float progress = 0;
			lock (lockHandle) {
				// Zero and NaN both fail this test, so the base progress is used until a real
				// ratio exists.
				if (curProgress > 0) {
					progress = curProgress;
				}
			}

			if (progress > 0) return progress;
			else return base.GetProgress();
		}

		protected override void ThreadFunction() {
			ZipOutputStream zipStream = null;

			try {

				
				// This is a static SharpZipLib setting, so it affects every zip operation in the
				// process, including ZipFolderThread.
				ZipConstants.DefaultCodePage = 0;
				DateTime startTime = default(DateTime);
				if (verbose) startTime = System.DateTime.Now;

				string directoryName = Path.GetDirectoryName(destZipFile);
				if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
					Directory.CreateDirectory(directoryName);

				zipStream = new ZipOutputStream(File.Create(destZipFile));

				if (password != null) {
					zipStream.Password = password;
				}
				
				zipStream.SetLevel(compressionLevel);

				FileInfo fi = new FileInfo(srcFile);

				// Only the bare file name is used, so the archive holds no folder structure.
				var entry = new ZipEntry(ZipEntry.CleanName(Path.GetFileName(srcFile)));
				entry.DateTime = fi.LastWriteTime;
				entry.Size = fi.Length;
				zipStream.PutNextEntry(entry);
				float size = entry.Size;

				float sizeSum = 0;

				byte[] buffer = new byte[4096];
				using (FileStream inputStream = File.OpenRead(srcFile)) {
					StreamUtils.Copy(inputStream, zipStream, buffer);
					sizeSum += inputStream.Length;
					lock (lockHandle) {
						// Set once after the full copy. For a 10,000-byte file this gives 10,000 /
						// 10,000 = 1. For an empty file it gives 0 / 0 = NaN, which GetProgress
						// treats as no progress.
						curProgress = sizeSum / size;
						if (curProgress > 1) curProgress = 1;
					}
				}

				zipStream.CloseEntry();

				if (verbose) {
					TimeSpan zipTime = System.DateTime.Now - startTime;
					Debug.Log ("zip time: " + TimeUtility.FormatTimeSpan (zipTime, true));
				}
			} catch (Exception x) {
				try {
					File.Delete (destZipFile);
				} catch (Exception y) {
					Debug.LogException (y);
				}
				
				throw new Exception ("Zipping to " + destZipFile, x);
			} finally {
				if (zipStream != null) {
					// Makes Close also close the FileStream from File.Create, including on the
					// failure path.
					zipStream.IsStreamOwner = true;
					zipStream.Close ();
				}
			}
		}

	}

}
