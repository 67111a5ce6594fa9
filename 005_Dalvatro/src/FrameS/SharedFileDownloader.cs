/*
 * Downloads a shared file into sharedPath when it is missing or outdated. The outer chain
 * optionally logs in, refreshes the remote file list, and then runs the checked downloader. That
 * downloader can resolve the entry by name from the refreshed list. If the file is not up to date,
 * it adds a presigned URL request and an S3 binary download, and it stamps the saved file with the
 * server time on success. A static flag makes instances that ask for it run one at a time.
 */
using System.IO;
using UnityEngine;
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    public class SharedFileDownloader : SerialCoroutine
    {
        public SharedFileDownloader(SerializableFileListEntry fileEntry, bool autoRelog, bool blockParallelExecution)
        {
            if (autoRelog)
                AddChildCoroutine(new LoginRequest(""));

            AddChildCoroutine(new Dalvatro.RemoteFileListRequest());
            AddChildCoroutine(new SharedFileCheckedDownloader(fileEntry, blockParallelExecution));
        }

        public SharedFileDownloader(string fileName, bool autoRelog, bool blockParallelExecution)
        {
            if (autoRelog)
                AddChildCoroutine(new LoginRequest(""));

            AddChildCoroutine(new Dalvatro.RemoteFileListRequest());
            AddChildCoroutine(new SharedFileCheckedDownloader(fileName, blockParallelExecution));
        }
    }

    public class SharedFileCheckedDownloader : SerialCoroutine
    {
        /// <summary>
        /// Stays empty with the name constructor, so the lookup happens in DelayedInit, after the
        /// outer chain has refreshed the file list.
        /// </summary>
        private SerializableFileListEntry? fileEntry;
        private readonly string fileName;
        private bool blockParallelRun = false;
        /// <summary>
        /// Static, so it is shared by every instance. Only instances with blockParallelRun set take
        /// or release it.
        /// </summary>
        private static bool openerLocked = false; //single shared path for parallel execution

        public SharedFileCheckedDownloader(SerializableFileListEntry fileEntry, bool blockParallelExecution)
        {
            this.fileEntry = fileEntry;
            this.fileName = null;
            this.blockParallelRun = blockParallelExecution;
            // Fixed weight of 10; the S3 child below gets a size-based weight instead.
            weight = 10;
        }
        public SharedFileCheckedDownloader(string fileName, bool blockParallelExecution)
        {
            this.fileName = fileName;
            this.blockParallelRun = blockParallelExecution;
            weight = 10;
        }

        protected override void DelayedInit()
        {
            if (!fileEntry.HasValue)
                fileEntry = SingleAccessPoint<Dalvatro.MultimediaBrowser>.instance.remoteFileList.GetRemoteFileData(fileName);

            // An unknown name only logs a warning. No children are added, so nothing is
            // downloaded.
            if (!fileEntry.HasValue)
            {
                Debug.LogWarning("file " + fileName + " not found on server file list");
                return;
            }

            string fileSavePath = IOUtility.SanifyPath(Path.Combine(GenericSettings<Configuration>.instance.sharedPath, fileEntry.Value.cleanName));

            // File size is not compared here, only the timestamp check.
            if (fileEntry.Value.ExistsAndIsUpdated(GenericSettings<Configuration>.instance.sharedPath, false, false))
            {
                if (verbose)
                    Debug.Log("---> file already up to date: " + fileSavePath);
            }
            else
            {
                var key = new DownloadPresignedUrl(GenericSettings<Configuration>.instance.downloadSharedFile, fileEntry.Value.cleanName, "file_name", "url");
                AddChildCoroutine(key);

                if (verbose)
                    Debug.Log("saving " + fileSavePath);

                var saver = new S3BinaryDownloader(key, fileSavePath, ConfigurationManager.useEncryption);
                // Example: a 2,097,152-byte file gives a weight of 2048.
                saver.weight = fileEntry.Value.file_size / 1024f; //weight = the number of kbytes
                AddChildCoroutine(saver);

                // Setting the modification time to the server timestamp makes the next check treat
                // the file as up to date. This runs only on success.
                saver.successEvent += delegate
                {
                    File.SetLastWriteTime(fileSavePath, fileEntry.Value.time_stamp);
                };
            }
        }
        /// <summary>
        /// Releases the flag at the end only when this instance waits for it, so non-blocking
        /// instances never clear another's lock.
        /// </summary>
        protected override void EndExecution()
        {
            base.EndExecution();
            //At the end or blocking coroutines, remove block
            if (blockParallelRun)
                openerLocked = false;
        }

        /// <summary>
        /// WaitWhile checks this predicate each frame. Test and set happen in one main-thread call,
        /// so two waiting instances cannot both take the flag.
        /// </summary>
        public override System.Collections.IEnumerator MainCoroutine()
        {
            //Try to lock for blocking coroutines
            if (blockParallelRun)
                yield return new WaitWhile(() => { if (openerLocked) return true; else { openerLocked = true; return false; } });

            yield return base.MainCoroutine();
        }
    }
}
