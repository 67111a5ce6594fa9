/*
 * Writes a string to a file when the thread function runs. The string comes either from the
 * constructor or from a provider. Parent folders are created first, and the encoding depends on
 * forceUnicode. The last-write time can be stamped afterwards. On failure the file is deleted and
 * the error is rethrown with the hierarchy and path.
 */
using System;
using System.IO;
using Dorlenia;
using System.Text;

namespace Dorlenia
{
	public class WriteTextFileThread : BaseThread
	{

		protected string path;
		string text;
		ContentProvider<string> textProvider;

		DateTime? writeTime;

		/// <summary>
		/// Chosen once at construction and applied to both the direct-text and provider paths.
		/// </summary>
		private readonly bool forceUnicode;
		public WriteTextFileThread(string path, string text, DateTime? writeTime = null, bool forceUnicode = false)
		{
			this.path = path;
			this.text = text;
			this.textProvider = null;
			this.writeTime = writeTime;
			this.forceUnicode = forceUnicode;
		}

		public WriteTextFileThread(string path, ContentProvider<string> provider, DateTime? writeTime = null, bool forceUnicode = false)
		{
			this.path = path;
			// Exactly one of text and textProvider is set. ThreadFunction checks the provider
			// first.
			this.text = null;
			this.textProvider = provider;
			this.writeTime = writeTime;
			this.forceUnicode = forceUnicode;
		}

		protected override void ThreadFunction()
		{
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));

				// Unicode writes UTF-16 with no byte order mark; otherwise the text is written as UTF-8.
				if (forceUnicode)
				{
					byte[] bytes = null;
					if (textProvider != null)
					{
						bytes = Encoding.Unicode.GetBytes(textProvider.GetContent());
					}
					else
					{
						bytes = Encoding.Unicode.GetBytes(text);
					}

					File.WriteAllBytes(path, bytes);
				}
				else
				{
					if (textProvider != null)
					{
						File.WriteAllText(path, textProvider.GetContent());
					}
					else
					{
						File.WriteAllText(path, text);
					}
				}

				// Stamped last so the write itself does not overwrite the requested time.
				if (writeTime != null)
					File.SetLastWriteTime(path, (DateTime)writeTime);
			}
			catch (Exception e)
			{
				// Removes any partial output before rethrowing, so a failed write leaves no
				// half-written file behind.
				File.Delete(path);
				throw new Exception(GetHierarchy() + " Writing: " + path, e);
			}
		}

	}
}
