/*
 * Sets up the generic check-and-load coroutine for the shared media folder. It uses the shared
 * file list service, the shared download URL, the shared local path, and the encryption setting
 * from ConfigurationManager. An optional provider of required file names is passed straight
 * through to the base.
 */
using UnityEngine;
using System.Collections.Generic;
using Dorlenia;

namespace FrameS
{
    /// <summary>
	/// Check local shared file list and update it.
	/// </summary>
    public class MultimediaDownloader : CheckAndLoadCoroutine
    {
        public MultimediaDownloader(ContentProvider<List<string>> requiredFilesProvider = null)
            : base(null, GenericSettings<Configuration>.instance.loadSharedFileList,
            GenericSettings<Configuration>.instance.downloadSharedFile,
            GenericSettings<Configuration>.instance.sharedPath, requiredFilesProvider, null, null,
            false, false, ConfigurationManager.useEncryption)
        { }
    }
}
