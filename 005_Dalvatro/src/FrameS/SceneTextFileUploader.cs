/*
 * Uploads text to a named file of a scene in two serial children. The first asks the upload
 * endpoint for presigned URLs for the scene and file name, and the second uploads the text to S3
 * using the "scene" URL. The constructors differ only in taking a fixed string or a content
 * provider.
 */
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    public class SceneTextFileUploader : SerialCoroutine
    {
        public SceneTextFileUploader(string sceneName, string fileName, string content)
        {
            ContentProvider<string> provider = AddPresignedParser(sceneName, fileName, "scene");
            AddChildCoroutine(new S3TextUploader(provider, content));
        }

        public SceneTextFileUploader(string sceneName, string fileName, ContentProvider<string> contentProvider)
        {
            ContentProvider<string> provider = AddPresignedParser(sceneName, fileName, "scene");
            AddChildCoroutine(new S3TextUploader(provider, contentProvider));
        }

        /// <summary>
        /// The URL request is added before the uploader, because the returned provider reads the
        /// URL dictionary only when the uploader runs.
        /// </summary>
        private ContentProvider<string> AddPresignedParser(string sceneName, string fileName, string dictionaryKey)
        {
            DownloadPresignedUrlList downloadpresignedUrl = new DownloadPresignedUrlList(GenericSettings<Configuration>.instance.fullUploadUrl);
            downloadpresignedUrl.AddPostParameter("scene", sceneName);
            downloadpresignedUrl.AddPostParameter("name", fileName);
            AddChildCoroutine(downloadpresignedUrl);

            // Looks up dictionaryKey in the URL list that the request child returns.
            return new BasicDictionaryProvider<string, string>(downloadpresignedUrl, dictionaryKey);
        }
    }
}
