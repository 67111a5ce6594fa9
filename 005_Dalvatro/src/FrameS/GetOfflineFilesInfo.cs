/*
 * Lists every file under a local folder and its subfolders as a file list. Each entry holds the
 * file's full path, its size, its last write time and the given apiId. The list is built on the
 * first GetContent and cached until FreeContent clears it.
 */
using System.IO;
using Dorlenia;

namespace FrameS
{
    public class GetOfflineFilesInfo : ContentProvider<SerializableFileList>
    {
        string path;
        SerializableFileList filesList = null;

        int apiId;

        public GetOfflineFilesInfo(string localPath, int apiId = 0)
        {
            path = localPath;
            this.apiId = apiId;
        }

        public SerializableFileList GetContent()
        {
            // Built once; later calls return the same object even if files were added or removed
            // on disk since.
            if (filesList == null)
            {
                filesList = new SerializableFileList();
                var dirInfo = new DirectoryInfo(path);
                // A missing folder gives an empty list, not null.
                if (dirInfo.Exists)
                {
                    foreach (var file in dirInfo.EnumerateFiles("*.*", SearchOption.AllDirectories))
                    {
                        SerializableFileListEntry entry = default(SerializableFileListEntry);
                        entry.name = file.FullName;
                        entry.file_size = (ulong)file.Length;
                        entry.time_stamp = file.LastWriteTime;
                        entry.apiId = apiId;
                        filesList.list.Add(entry);
                    }
                }
            }
            return filesList;
        }

        public void FreeContent()
        {
            filesList = null;
        }
    }
}
