using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

namespace Dorlenia
{
	public static class ZipUtility
	{
		// NOTE: UnzipThread instead
		 
		[Obsolete("use UnzipThread or UnzipFolderThread instead", true)]
		public static void unzip(string src, string dest, string password = null)
		{
			FileStream fs = null;
			ZipInputStream zipStream = null;
			FileStream outFs = null;
				
			try
			{
				// Only the first entry of the archive is extracted, and GetNextEntry returns null
				// on an empty archive.
				fs = new FileStream(src, FileMode.Open, FileAccess.Read);
				
				zipStream = new ZipInputStream(fs);
				if (password != null)
					zipStream.Password = password;

				ZipEntry entry = zipStream.GetNextEntry();

				// unzip only the first file!
				outFs = new FileStream(Path.Combine(dest, entry.Name), FileMode.Create, FileAccess.Write);
				int size;
				
				byte[] data = new byte[4096];
				
				// The last pass writes zero bytes when Read returns 0, which ends the loop.
				do
				{
					size = zipStream.Read(data, 0, data.Length);
					outFs.Write(data, 0, size);
				} while (size > 0);
			}
			finally
			{
                if (zipStream != null)
					zipStream.Close();

                if (outFs != null)
					outFs.Close();

                if (fs != null)
					fs.Close(); 
			}
		}

		// NOTE: ZipFolderThread instead
		
		[Obsolete("use ZipFolderThread instead", true)]
		// input is a folder path, output zip
		public static void zip(string folderPath, string zipPath, string password = null)
		{
			// Compression level 3 trades some size for speed on a scale where 9 is strongest.
			ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipPath));
			if (password != null)
				zipStream.Password = password;
			zipStream.SetLevel(3);

			// Entry names are the file paths with this many leading characters removed, so entries
			// are relative to folderPath.
			int folderOffset = folderPath.Length;

			if (Directory.Exists(folderPath))
			{
				CompressFolder(folderPath, zipStream, folderOffset);
			}
			else
			{
				// get folder only
				string[] splits = folderPath.Split('/');
				// A single file keeps its own name: for "a/b/c.txt" the offset drops to 4, giving
				// "c.txt". Only '/' is treated as a separator.
				folderOffset = folderOffset - splits[splits.Length-1].Length;

				string filename = folderPath;
				FileInfo fi = new FileInfo(filename);
				
				// Make the name in zip based on the folder
				string entryName = filename.Substring(folderOffset);
				entryName = ZipEntry.CleanName(entryName);

				ZipEntry newEntry = new ZipEntry(entryName);
				newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
				newEntry.Size = fi.Length;

				zipStream.PutNextEntry(newEntry);

				// ADD FILE CONTENT
				byte[] buffer = new byte[4096];
				using (FileStream streamReader = File.OpenRead(filename))
				{
					StreamUtils.Copy(streamReader, zipStream, buffer);
				}
				zipStream.CloseEntry();
			}
			
			// Set just before Close so the file opened by File.Create is also released.
			zipStream.IsStreamOwner = true; // Makes the Close also Close the underlying stream
			zipStream.Close();
		}
		
		/// <summary>
		/// Adds files of this folder, then recurses into subfolders, all sharing the same name
		/// offset.
		/// </summary>
		private static void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
		{
			string[] files = Directory.GetFiles(path);

			foreach (string filename in files)
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(filename);

				// Make the name in zip based on the folder
				string entryName = filename.Substring(folderOffset);
				entryName = ZipEntry.CleanName(entryName);

				ZipEntry newEntry = new ZipEntry(entryName);
				newEntry.DateTime = fi.LastWriteTime; // Note the zip format stores 2 second granularity
				newEntry.Size = fi.Length;

				zipStream.PutNextEntry(newEntry);

				// Zip the file in buffered chunks
				// the "using" will close the stream even if an exception occurs
				byte[] buffer = new byte[4096];
				using (FileStream streamReader = File.OpenRead(filename))
				{
					StreamUtils.Copy(streamReader, zipStream, buffer);
				}
				zipStream.CloseEntry();
			}
			string[] folders = Directory.GetDirectories(path);

			foreach (string folder in folders)
			{
				CompressFolder(folder, zipStream, folderOffset);
			}
		}
	}
}
