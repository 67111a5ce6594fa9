/*
 * Base class for local file requests that resolves the path once, in the constructor.
 */
using System.IO;
using UnityEngine;

namespace Dorlenia.Services
{
    public abstract class FilesystemRequest : Request
    {
        //  -- Fields --

        public FilesystemMethod method;
        public string path;

        public FilesystemRequest(FilesystemMethod method, string path, bool isTrackedResource)
        {
            if (isTrackedResource)
            {
                // Tracked resources live under the local storage path. For example, "res/a.txt"
                // becomes localStoragePath/res/a.txt, and each '/' is then turned into the
                // platform separator. Untracked paths are kept as given.
                path = ServicesManager.Instance.dorleniaSettings.localStoragePath + "/" + path;
                path = path.Replace('/', Path.DirectorySeparatorChar);
            }

            this.method = method;
            this.path = path;
        }
    }
}
