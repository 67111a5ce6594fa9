using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Asks for the signed link of a file that stands in a folder ("mainpath"/"subpath" form
    /// fields); tags, when given, are sent for the upload to carry.
    /// </summary>
    public class DownloadPositionedPresignedUrl : DownloadPresignedUrl
    {
        public DownloadPositionedPresignedUrl(string serviceUrl, string mainFolder, string subFolder, string fileName,
            string fileNameParameter = "files", string tags = null)
            : base(serviceUrl, fileName, fileNameParameter, "url")
        {
            AddPostParameter("mainpath", mainFolder);
            AddPostParameter("subpath", subFolder);
            if (!string.IsNullOrEmpty(tags))
            {
                AddPostParameter("tags", tags);
            }
        }
    }
}
