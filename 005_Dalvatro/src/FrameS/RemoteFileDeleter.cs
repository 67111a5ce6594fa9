/*
 * Two coroutines that ask the server to delete a file. The first uses a caller-supplied URL and
 * can name a scene; the second targets model files at the configured URL. Both build the POST form
 * in the constructor and add the logged user's session token only when the coroutine runs. Both
 * send the form through a TextFileDownloadRequest child and report success or failure from that
 * child. A logged user must therefore exist at run time.
 */
using System.Collections;
using Dorlenia;
using Dorlenia.HTTP;
using UnityEngine;

namespace FrameS
{
    public class RemoteFileDeleter : BaseCoroutine
    {
        protected PostHTTPRequest request;

        public RemoteFileDeleter(string serviceUrl, string fileName, string sceneName)
        {
            var url = serviceUrl;
            request = new PostHTTPRequest(url);

            // The same name is sent under both "name" and "file_name".
            request.addField("name", fileName);
            request.addField("file_name", fileName);
            // The scene field is left out when sceneName is null or empty.
            if (!string.IsNullOrEmpty(sceneName))
            {
                request.addField("scene", sceneName);
            }

            // Logged during construction, so only the verbose value in place at that point takes
            // effect.
            if (verbose)
                Debug.Log("POST PARAMS -->> filename=" + fileName);
        }

        public override IEnumerator MainCoroutine()
        {
            User user = LazyCreateSingleton<UserManager>.instance.loggedUser;

            // Added here rather than in the constructor, so the session token used is the one
            // current when the coroutine runs.
            request.addField("token", user.sessionToken);

            TextFileDownloadRequest downloader = new TextFileDownloadRequest(request);
            downloader.verbose = this.verbose;

            // In blocking mode the child runs to the end synchronously; otherwise the coroutine
            // yields until it finishes.
            if (blocking)
                downloader.RunAsChildBlocking(this);
            else
                yield return downloader.RunAsChild(this);

            if (downloader.success)
            {
                CallCompletedWithSuccess();
            }
            else
            {
                // The failed child is passed on, so failure details come from it.
                CallCompletedWithFailure(downloader);
            }
        }
    }

    public class RemoteModelFileDeleter : BaseCoroutine
    {
        private PostHTTPRequest request;

        public static bool IsDeleteAvailable() => Installer.IsAPIavailable("2.4.1");

        public RemoteModelFileDeleter(string fileName)
        {
            request = new PostHTTPRequest(GenericSettings<Configuration>.instance.DeleteModelFileUrl);
            request.addField("files", fileName);
            // The platform is always sent as "Windows", whatever the app runs on.
            request.addField("platform", "Windows");
            // Logged always, unlike RemoteFileDeleter, which logs only when verbose is set.
            Debug.Log("POST PARAMS -->> fileName=" + fileName);
        }

        public override IEnumerator MainCoroutine()
        {
            User user = LazyCreateSingleton<UserManager>.instance.loggedUser;

            request.addField("token", user.sessionToken);

            TextFileDownloadRequest downloader = new TextFileDownloadRequest(request);
            downloader.verbose = this.verbose;

            if (blocking)
                downloader.RunAsChildBlocking(this);
            else
                yield return downloader.RunAsChild(this);

            if (downloader.success)
            {
                CallCompletedWithSuccess();
            }
            else
            {
                CallCompletedWithFailure(downloader);
            }
        }
    }

}
