/*
 * Provides a scene text file's content. It reads the local copy when that copy is up to date and
 * downloads it otherwise. The server entry comes from a fixed value or from a provider read in
 * DelayedInit. The local save path mirrors the entry's tail folder under persistentScenePath, and
 * that folder also forms the remote path. A download is three serial children: presigned URL
 * request, S3 download, and file write.
 */
using System.IO;
using UnityEngine;
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    public class SceneTextFileCheckAndDownload : SerialCoroutineProvider<string>
    {
        /// <summary>
        /// Stays null when the provider constructor is used.
        /// </summary>
        private SerializableFileListEntry? serverFileInfo;
        private ContentProvider<SerializableFileListEntry> serverFileInfoProvider;
        private bool downloadAsBinary = false;
        private readonly bool checkFileSize = true;

        public SceneTextFileCheckAndDownload(SerializableFileListEntry serverFileInfo, bool downloadAsBinary = false, bool checkFileSize = true)
        {
            this.serverFileInfo = serverFileInfo;
            this.downloadAsBinary = downloadAsBinary;
            this.checkFileSize = checkFileSize;
        }

        public SceneTextFileCheckAndDownload(ContentProvider<SerializableFileListEntry> serverFileInfoProvider, bool downloadAsBinary = false, bool checkFileSize = true)
        {
            this.serverFileInfoProvider = serverFileInfoProvider;
            this.downloadAsBinary = downloadAsBinary;
            this.checkFileSize = checkFileSize;
        }

        protected override void DelayedInit()
        {
            base.DelayedInit();

            // The provider wins when set, and it is read only at DelayedInit, so an earlier step
            // in a parent chain can fill it first.
            SerializableFileListEntry currentData = serverFileInfoProvider != null ?
                serverFileInfoProvider.GetContent() : serverFileInfo.Value;

            // The same tail folder builds both the remote path and the local folder, so the two
            // trees match.
            string tailFolder = IOUtility.GetTailFolder(currentData.name, true);

            string url = IOUtility.UrlCombine(tailFolder, currentData.cleanName);
            string folderSavePath = Path.Combine(GenericSettings<Configuration>.instance.persistentScenePath, tailFolder);
            string fileSavePath = Path.Combine(folderSavePath, currentData.cleanName);

            if (verbose)
                Debug.Log("SceneTextFileCheckAndDownload( " + url + " to " + fileSavePath);

            // checkFileSize decides whether size must match as well as timestamp.
            var checkTS = currentData.ExistsAndIsUpdated(folderSavePath, checkFileSize, false);

            if (checkTS) //timestamp ok and size ok
            {
                if (verbose)
                    Debug.Log("file already available, reading: " + fileSavePath);

                // Added as a provider child, like the S3 download in the other branch, so either
                // path yields the text.
                AddChildCoroutineProvider(new ReadTextFileThread(fileSavePath));
            }
            else
            {
                if (verbose)
                    Debug.Log("file not available, downloading: " + url);

                //1. url computation
                DownloadPresignedUrl downloadPresignedUrl = new DownloadPresignedUrl(GenericSettings<Configuration>.instance.fullDownloadUrl, currentData.cleanName, "file_name", "url");
                // The server resolves the presigned URL from this remote relative path.
                downloadPresignedUrl.AddPostParameter("path", url);
                AddChildCoroutine(downloadPresignedUrl);

                //2. S3 download
                CoroutineProvider<string> s3Download = new S3TextDownloader(downloadPresignedUrl, downloadAsBinary);
                // The S3 child reads its URL from the request above when it runs. The write step
                // then saves its text and passes the server timestamp.
                AddChildCoroutineProvider(s3Download);

                //3. save to file
                AddChildCoroutine(new WriteTextFileThread(fileSavePath, s3Download, currentData.time_stamp, false));
            }
        }
    }
}
