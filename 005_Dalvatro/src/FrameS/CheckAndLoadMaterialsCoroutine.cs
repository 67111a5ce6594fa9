using System.Collections.Generic;
using Dorlenia;

namespace FrameS
{
    /// <summary>
    /// Check the local custom materials folder against the custom and the shared material lists
    /// and update it; its content is the joined server list.
    /// </summary>
    public class CheckAndLoadMaterialsCoroutine : CheckAndLoadCoroutine
    {
        public CheckAndLoadMaterialsCoroutine(string userMsg, ContentProvider<List<string>> requiredFilesProvider = null,
            bool requireServerFileList = true, bool updateAvailableFiles = true, bool regexEnabled = false)
            : base(userMsg, GenericSettings<Configuration>.instance.getCustomMatsListServiceUrl,
            GenericSettings<Configuration>.instance.downloadCustomMatServiceUrl,
            GenericSettings<Configuration>.instance.matCustomPath, requiredFilesProvider,
            GenericSettings<Configuration>.instance.getSharedMatsListServiceUrl,
            GenericSettings<Configuration>.instance.downloadSharedMatServiceUrl,
            requireServerFileList, updateAvailableFiles, false, regexEnabled)
        { }
    }
}
