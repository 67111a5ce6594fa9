using System.IO;
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    /// <summary>
    /// Downloads a file that stands in a folder on the server into the same folders under the
    /// app folder, only when the local copy is missing or older than the server entry.
    /// </summary>
    public class PositionedFileCheckedDownloader : SerialCoroutine
    {
        private readonly SerializableFileListEntry fileEntry;

        public PositionedFileCheckedDownloader(SerializableFileListEntry fileEntry)
        {
            this.fileEntry = fileEntry;
            weight = 10;
        }

        protected override void DelayedInit()
        {
            string basePath = GenericSettings<Configuration>.instance.persistentAppPath;
            if (fileEntry.ExistsAndIsUpdated(basePath, false, true))
            {
                return;
            }

            string fileSavePath = IOUtility.SanifyPath(Path.Combine(basePath, fileEntry.mainPath, fileEntry.subPath, fileEntry.cleanName));
            var key = new DownloadPositionedPresignedUrl(GenericSettings<Configuration>.instance.downloadSharedFile,
                fileEntry.mainPath, fileEntry.subPath, fileEntry.cleanName, "file_name");
            AddChildCoroutine(key);

            var saver = new S3BinaryDownloader(key, fileSavePath);
            saver.weight = fileEntry.file_size / 1024f;
            AddChildCoroutine(saver);

            // The server time stamp makes the next check see the file as current.
            saver.successEvent += () => File.SetLastWriteTime(fileSavePath, fileEntry.time_stamp);
        }
    }
}
