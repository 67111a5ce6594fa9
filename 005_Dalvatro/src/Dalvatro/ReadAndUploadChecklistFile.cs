using UnityEngine;
using Dorlenia;
using FrameS;

namespace Dalvatro{
	/* Single coroutine to correctly upload a checklist file to FrameS.
	 * We need to read the file and send the data in separate steps, since all
	 * file IO operations must be performed in the main thread.
	 * The two actions are delegated to two sub-coroutine that are executed
	 * in sequence.
	 */
	public class ReadAndUploadChecklistFile : SerialCoroutine {

		public ReadAndUploadChecklistFile (string localFilePath, string remoteMainpath, string remoteSubpath, string remoteFileName, bool isTemporary = false) {

			// Reading and upload are separate children so the upload starts only after the whole
			// file has been read.
			CoroutineProvider<byte[]> fileReader = new ReadBinaryFileThread (localFilePath);      
			AddChildCoroutine (fileReader);
            AddChildCoroutine (new PositionedBinaryFileUploader (remoteMainpath, remoteSubpath, remoteFileName, fileReader, isTemporary).SetWeight(3f));
		}
	}
}
