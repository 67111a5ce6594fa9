/*
 * Recursively compresses a folder tree into a new zip archive. Entries are named by their path
 * relative to srcPath. CompressFolder walks files first, then subfolders, writing each file as one
 * entry. Only the root call updates the progress counters. It counts each top-level file and each
 * top-level folder as one step. Errors delete the archive and rethrow wrapped. The finally block
 * closes the zip stream and its file.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using Dorlenia;


namespace Dorlenia {
	public class ZipFolderThread : BaseThread {

		private readonly string destZipFile, srcPath;
		string password;
		int compressionLevel = 3;

		int totalCount;
		int curFile;
		System.Object lockHandle = new System.Object();
		
		public ZipFolderThread(string destZipFile, string srcPath, int compressionLevel = 3, string password = null) {
			this.destZipFile = destZipFile;
			this.srcPath = srcPath;
			this.password = password;
			this.compressionLevel = compressionLevel;

			lock (lockHandle) {
				totalCount = 0;
				curFile = 0;
			}
		}

		protected override float GetProgress() {
			float progress = 0;
			lock (lockHandle) {
				if (totalCount > 0) {
					// For example, 2 of 5 top-level items done gives 0.4. Before the first item
					// finishes, progress is 0 and the base value is returned.
					progress = curFile / (float) totalCount;
				}
			}

			if (progress > 0) return progress;
			else return base.GetProgress();
		}

		protected override void ThreadFunction() {
			ZipOutputStream zipStream = null;

			try {
				ZipConstants.DefaultCodePage = 0;
				DateTime startTime = default(DateTime);
				if (verbose)
					startTime = System.DateTime.Now;

				string directoryName = Path.GetDirectoryName(destZipFile);
				if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
					Directory.CreateDirectory(directoryName);

				zipStream = new ZipOutputStream(File.Create(destZipFile));

				if (password != null) {
					zipStream.Password = password;
				}
				
				zipStream.SetLevel(compressionLevel);

				
				// Strips the root from each file path. With srcPath "data" and file
				// "data/a/b.txt", the entry becomes "/a/b.txt" before CleanName normalizes it.
				int folderOffset = srcPath.Length;

				// A missing source folder is not an error. It yields an archive with no entries.
				if ( Directory.Exists(srcPath)) {
					//compress subdirectories
					CompressFolder(srcPath, zipStream, folderOffset, true);
				}
				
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
					zipStream.IsStreamOwner = true;
					zipStream.Close ();
				}
			}
		}

		/// <summary>
		/// Recurses depth-first. Every level reuses the same zip stream and folderOffset, so all
		/// entry names stay relative to the original root.
		/// </summary>
		private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset, bool isRoot = false) {		
			String[] files = Directory.GetFiles(path);
			String[] folders = Directory.GetDirectories(path);

			if (isRoot) {
				lock (lockHandle) {
					// Counts only direct children. For example, 3 files and 2 folders give 5
					// steps, however many files the subfolders hold.
					totalCount = files.Length + folders.Length;
					curFile = 0;
				}
			}
			
			foreach (String filename in files) {
				//Workaround for OSX metadata junk.
				if (Path.GetExtension(filename) == ".DS_Store" || Path.GetFileName(filename).StartsWith("__MACOSX", StringComparison.Ordinal) ) {
					if (isRoot) {
						lock (lockHandle) {
							curFile++;
						}
					}
					continue;
				}
				
				FileInfo fi = new FileInfo(filename);
				
				string entryName = filename.Substring (folderOffset);
				var entry = new ZipEntry (ZipEntry.CleanName (entryName));
				entry.DateTime = fi.LastWriteTime;
				entry.Size = fi.Length;
				zipStream.PutNextEntry (entry);

				// A new 4096-byte buffer is allocated for each file.
				byte[] buffer = new byte[4096];
				using (FileStream inputStream = File.OpenRead (filename)) {
					StreamUtils.Copy (inputStream, zipStream, buffer);
				}
				zipStream.CloseEntry ();

				if (isRoot) {
					lock (lockHandle) {
						
						curFile++;
					}
				}
			}
			
			foreach (String folder in folders) {
				// Called without isRoot, so nested levels never touch the counters. The whole
				// subtree then counts as one step here.
				CompressFolder(folder, zipStream, folderOffset);

				if (isRoot) {
					lock (lockHandle) { 
						curFile++;
					}
				}
			}
		}
	}
}
