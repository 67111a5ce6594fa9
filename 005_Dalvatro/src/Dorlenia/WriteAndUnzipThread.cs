/*
 * Writes the provided bytes to dest, then extracts that file's first entry into unzippedDest, as
 * two child steps.
 */
namespace Dorlenia
{
    using UnityEngine;
    using System;

    public class WriteAndUnzipThread : SerialCoroutine
    {
        public WriteAndUnzipThread(string dest, ContentProvider<byte[]> bytes, string unzippedDest, DateTime? writeTime = null)
        {
            AddChildCoroutine(new WriteBinaryFileThread(dest, bytes, writeTime));
            // Reads the file at dest, so the write child must finish first.
            var unzippedThread = new UnzipThread(unzippedDest, dest);
            unzippedThread.weight = 20;
            AddChildCoroutine(unzippedThread);
        }
    }
}
