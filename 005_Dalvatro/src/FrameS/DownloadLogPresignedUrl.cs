/*
 * Asks the log upload service for a presigned URL for one log file, posting the app type and the
 * client. It keeps the header key and value from the response so the upload can send them.
 */
using LitJson;
using Dorlenia;

namespace FrameS
{
    public class DownloadLogPresignedUrl : DownloadPresignedUrl
    {
        /// <summary>
        /// Empty until a response has been parsed by CompletedWithParameters.
        /// </summary>
        public string headerKey { get; private set; } = "";
        public string headerValue { get; private set; } = "";

        public DownloadLogPresignedUrl(
            string fileName,
            string client) :
            base(GenericSettings<Configuration>.instance.logUploadServiceUrl, fileName, "files", "url")
        {
            AddPostParameter("type", GenericSettings<Configuration>.instance.appType.ToString());
            AddPostParameter("client", client);
        }

        protected override void CompletedWithParameters(JsonData fileData)
        {
            this.headerKey = fileData["header_key"].ToString();
            this.headerValue = fileData["header_value"].ToString();
        }
    }
}
