/*
 * Writes a byte array to a file when the thread function runs. The bytes come either from the
 * constructor or from a provider. Parent folders are created first, and the last-write time can be
 * stamped afterwards. On any failure the partial file is deleted, and the error is rethrown
 * wrapped with this thread's hierarchy and the path.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using Dorlenia;

namespace Dorlenia {
	public class WriteBinaryFileThread : BaseThread {

		protected string path;
		byte [] bytes;
		ContentProvider <byte []> bytesProvider;
		DateTime? writeTime;

		public WriteBinaryFileThread(string path, byte [] bytes, DateTime? writeTime = null) {
			this.path = path;
			this.bytes = bytes;
			this.writeTime = writeTime;
		}

		public WriteBinaryFileThread(string path, ContentProvider <byte []> provider, DateTime? writeTime = null) {
			this.path = path;
			this.bytesProvider = provider;
			this.writeTime = writeTime;
		}

		protected override void ThreadFunction () {
			try {
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				if (bytesProvider != null) {	
					// The provider is only asked for content at write time, not at construction.
					byte [] contentBytes = bytesProvider.GetContent();
					File.WriteAllBytes (path, contentBytes);
				} else {
					File.WriteAllBytes (path, bytes);
				}
				
				// Runs after the write, because writing would otherwise reset the timestamp.
				if (writeTime != null)
					File.SetLastWriteTime(path, (DateTime) writeTime);
				
			} catch (Exception e) {
				//if the write failed, make sure the file doesnt exist
				if (File.Exists(path)) File.Delete(path);
				
				throw new Exception(GetHierarchy() + " Writing: " + path, e);
			}
		}

	}
}
