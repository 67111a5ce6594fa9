/*
 * Downloads a text file of the current scene in two serial children. The first requests a
 * presigned URL for sceneName/filename, and the second downloads the text from S3. The text is
 * then available through GetContent.
 */
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    public class TextFileDownloader : SerialCoroutine, CoroutineProvider<string>
    {
        private CoroutineProvider<string> textProvider;
        /// <summary>
        /// Returns null when no downloader exists, and otherwise whatever the S3 child currently
        /// holds.
        /// </summary>
        public string GetContent()
        {
            if (textProvider != null)
                return textProvider.GetContent();
            return null;
        }
        public void FreeContent()
        {
            if (textProvider != null)
                textProvider.FreeMemory();
        }
        /// <summary>
        /// Releasing this coroutine also releases the downloaded text through the S3 child's
        /// FreeMemory.
        /// </summary>
        public override void FreeMemory()
        {
            base.FreeMemory();
            FreeContent();
        }

        public TextFileDownloader(string filename, bool skipMissingFile = false, bool downloadAsBinary = false)
        {
            DownloadPresignedUrl downloadPresignedUrl = new DownloadPresignedUrl(GenericSettings<Configuration>.instance.fullDownloadUrl, filename, "file_name", "url");

            string finalUrl = IOUtility.UrlCombine(GenericSettings<Configuration>.instance.currentSceneName, filename);
            downloadPresignedUrl.AddPostParameter("path", finalUrl);
            AddChildCoroutine(downloadPresignedUrl);

            textProvider = new S3TextDownloader(downloadPresignedUrl, downloadAsBinary);
            AddChildCoroutine(textProvider);
        }
    }
}
