/*
 * Uploads a local log file as one serial chain. The steps are an optional login, reading the
 * file's bytes, asking for a presigned URL under a name prefixed with the user name, and then
 * uploading the bytes to S3 with the header that the URL response returns.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.AmazonS3;

namespace FrameS
{
    public class LogFileUploader: SerialCoroutine
    {
        public LogFileUploader(string fullFilenamePath, string client = "")
        {
            User user = UserManager.instance.loggedUser;
            // A login request is added only when the user reports being logged in.
            if (user.IsLogged())
            {
                AddChildCoroutine(new LoginRequest());
            }

            string fileName = System.IO.Path.GetFileName(fullFilenamePath);
            if(!string.IsNullOrWhiteSpace(user.username))
            {
                // E.g. user name user1 and path logs/app.log give the upload name user1-app.log; a
                // blank user name keeps app.log.
                fileName = user.username + "-" + fileName;
            }

            CoroutineProvider<byte[]> readFileThread = new ReadBinaryFileThread(fullFilenamePath);
            AddChildCoroutine(readFileThread);

            DownloadLogPresignedUrl downloadLogPresignedUrl = new DownloadLogPresignedUrl(fileName, client);
            AddChildCoroutine(downloadLogPresignedUrl);

            S3BinaryUploader binaryUploader = new S3BinaryUploader(downloadLogPresignedUrl, readFileThread);
            // Runs when the URL step succeeds, which comes before the uploader in the chain, so
            // the header is on the uploader before it starts.
            downloadLogPresignedUrl.successEvent += () =>
            {
                // headers must be added by the time we reach this child process
                binaryUploader.AddHeader(downloadLogPresignedUrl.headerKey, downloadLogPresignedUrl.headerValue);
            };
            AddChildCoroutine(binaryUploader);
        }

		public static bool IsAPIavailable()
		{
			// Delegates to Installer.IsAPIavailable with the version string 2.3.0.
			return Installer.IsAPIavailable("2.3.0");
		}
    }
}
