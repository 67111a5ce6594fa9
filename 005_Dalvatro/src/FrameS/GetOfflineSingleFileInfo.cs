/*
 * Describes one local file as a file-list entry (full path, size, last write time, apiId), or
 * returns null when the file does not exist. Nothing is cached: each GetContent call reads the
 * file system again, which is why FreeContent has nothing to release.
 */
using System.IO;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// returns null if the file does not exist
    /// </summary>
    public class GetOfflineSingleFileInfo : ContentProvider<SerializableFileListEntry?>
    {
        string filePath;
        int apiId;

        public GetOfflineSingleFileInfo(string localFilePath, int apiId = 0)
        {
            filePath = localFilePath;
            this.apiId = apiId;
        }

        /// <summary>
        /// The FileInfo is created on each call, so the result reflects the file as it is at that
        /// moment.
        /// </summary>
        public SerializableFileListEntry? GetContent()
        {
            var fileInfo = new FileInfo(filePath);
            if (!fileInfo.Exists)
                return null;

            return new SerializableFileListEntry
            {
                name = fileInfo.FullName,
                file_size = (ulong)fileInfo.Length,
                time_stamp = fileInfo.LastWriteTime,
                apiId = apiId
            };
        }

        public void FreeContent()
        {
        }
    }
}
