/*
 * Reads a local file, then uploads its bytes to the given remote path as two serial steps; the
 * uploader takes the read thread as its data source. A missing file at construction only logs a
 * warning and adds no steps.
 */
using FrameS;
using System.IO;
using UnityEngine;
using Dorlenia;

namespace Dalvatro
{
	public class ReadAndUploadPositionedFile : SerialCoroutine
	{
		public ReadAndUploadPositionedFile(string localFilePath, string remoteMainpath, string remoteSubpath, string remoteFileName, bool isTemporary = false)
		{
			if (File.Exists(localFilePath))
			{
				ReadBinaryFileThread readThr = new ReadBinaryFileThread(localFilePath);
				AddChildCoroutine(readThr);
				// The upload is given a weight of 3.
				BaseCoroutine pbfu = new PositionedBinaryFileUploader(remoteMainpath, remoteSubpath, remoteFileName, readThr, isTemporary).SetWeight(3f);
				AddChildCoroutine(pbfu);
			}
			else
			{
				Debug.LogWarning("file to upload not found: " + localFilePath);
			}
		}
	}
}
