/*
 * Uploads bytes in two serial steps. A DownloadPresignedUrl child first requests a presigned URL
 * from the given server url, sending fileName under fileNameParameter. An S3BinaryUploader built
 * on that same child then sends the bytes. The two constructors differ only in giving the bytes
 * directly or through a provider.
 */
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS{
    public class BinaryFileUploader : SerialCoroutine
    {
        private DownloadPresignedUrl presignedUrlProvider;
        public BinaryFileUploader(string url, string fileName, byte[] content, string fileNameParameter = "file_name")
        {
            presignedUrlProvider = new DownloadPresignedUrl(url, fileName, fileNameParameter, "url");
            AddChildCoroutine(presignedUrlProvider);
            AddChildCoroutine(new S3BinaryUploader(presignedUrlProvider, content));
        }

        public BinaryFileUploader(string url, string fileName, ContentProvider<byte[]> contentProvider, string fileNameParameter = "file_name")
        {
            presignedUrlProvider = new DownloadPresignedUrl(url, fileName, fileNameParameter, "url");
            AddChildCoroutine(presignedUrlProvider);
            AddChildCoroutine(new S3BinaryUploader(presignedUrlProvider, contentProvider));
        }

        public void AddPostParameter(string key, string value)
        {
            presignedUrlProvider.AddPostParameter(key, value);
        }
    }
}
