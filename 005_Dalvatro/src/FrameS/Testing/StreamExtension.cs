/*
 * Copies one stream into another in 1024-byte chunks, flushing after each write and logging
 * running totals; 2500 bytes copy as 1024, 1024 and 452.
 */
using System.IO;
using UnityEngine;

namespace FrameS.Testing
{
	public static class StreamExtension
	{
		static readonly int BUFFER_SIZE = 1024;
		public static void CopyTo(this Stream input, Stream output)
		{
			byte[] buffer = new byte[BUFFER_SIZE];
			Debug.Log("buf len= " + buffer.Length);
			int bytesRead;
			int total = 0;

			while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
			{
				total += bytesRead;
				Debug.Log("copyTo total= " + total + " step= " + bytesRead);
				output.Write(buffer, 0, bytesRead);
				output.Flush();
			}
			if (bytesRead <= 0)
			{
				Debug.LogError("data truncated " + bytesRead);
			}
			Debug.Log("output len= " + output.Length);
		}
	}
}
