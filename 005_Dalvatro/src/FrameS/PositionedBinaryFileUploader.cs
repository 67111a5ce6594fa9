using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;
using Dorlenia.AmazonS3;

namespace FrameS
{
    /// <summary>
    /// Uploads a file on the server and sets the file position
    /// </summary>
    public class PositionedBinaryFileUploader : SerialCoroutine
    {
        private DownloadPresignedUrl presignedUrlProvider;

        private const string S3TagKey = "x-amz-tagging";
        private const string AutoDeleteTagValue = "Temp=24";

        /// <summary>
        /// True only when the server API is at least 2.4.3, the version these tagging calls depend
        /// on.
        /// </summary>
        public static bool IsTagServiceAvailable()
        {
            return Installer.IsAPIavailable("2.4.3");
        }

        /// <summary>
        /// Upload a file by passing an array of bytes as content
        /// </summary>
        public PositionedBinaryFileUploader(string mainFolder, string subFolder, string fileName, byte[] content, bool isTemporary = false)
        {
            string tags = BuildTagsString(isTemporary);
            // The presigned URL is fetched first as a child coroutine, so the uploader can read it
            // when it runs.
            presignedUrlProvider = new DownloadPositionedPresignedUrl(
                GenericSettings<Configuration>.instance.uploadSharedFile, mainFolder, subFolder, fileName, "files", tags);
            AddChildCoroutine(presignedUrlProvider);

            BaseWebRequestCoroutine uploader = new S3BinaryUploader(presignedUrlProvider, content);
            // The tag header is only added when the server reports API 2.4.3 or later; the tag
            // string is still passed to the presigned-URL request either way.
            if (isTemporary && IsTagServiceAvailable())
            {
                uploader.AddHeader(S3TagKey, AutoDeleteTagValue);
            }
            AddChildCoroutine(uploader);
        }

        /// <summary>
        /// Upload a file by passing a ContentProvider, this allows to run another coroutine
        /// before the upload, used when you want to get the bytes from a file. note: fileName should already contain the extension
        /// </summary>
        public PositionedBinaryFileUploader(string mainFolder, string subFolder, string fileName, ContentProvider<byte[]> contentProvider, bool isTemporary = false)
        {
            string tags = BuildTagsString(isTemporary);
            presignedUrlProvider = new DownloadPositionedPresignedUrl(
                GenericSettings<Configuration>.instance.uploadSharedFile, mainFolder, subFolder, fileName, "files", tags);
            AddChildCoroutine(presignedUrlProvider);

            // Same order as the byte-array constructor; the content provider runs inside the
            // uploader, after the URL is known.
            BaseWebRequestCoroutine uploader = new S3BinaryUploader(presignedUrlProvider, contentProvider);
            if (isTemporary && IsTagServiceAvailable())
            {
                uploader.AddHeader(S3TagKey, AutoDeleteTagValue);
            }
            AddChildCoroutine(uploader);
        }

        /// <summary>
        /// Returns null for permanent files, so no tag string goes into the presigned-URL request.
        /// </summary>
        private static string BuildTagsString(bool isTemporary)
        {
            if (isTemporary)
            {
                return AutoDeleteTagValue;
            }
            return null;
        }
    }
}
