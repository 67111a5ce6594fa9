/*
 * Provides the file path that BaseFileBrowser asks for, using a SimpleFileBrowser load dialog
 * limited to png and jpg files. The callback passed to GetFilePath is kept in a field, and the
 * dialog's success handler invokes it later. If the dialog cannot be shown, the error goes to
 * onFail. A cancel produces no callback.
 */
using UnityEngine;

namespace Dalvatro
{
    /// <summary>
    /// Comparte archivo usando SimpleFileBrowser
    /// </summary>
    public class ShareFileBrowser : RemoteAssistance.BaseFileBrowser {

        public ShareFileBrowser() {}

        System.Action<string> onComplete;

        protected override void GetFilePath(System.Action<string> onComplete)
        {
            // Stored so that OnSuccess, which the dialog calls later, can reach it. A new request
            // overwrites the previous callback.
            this.onComplete = onComplete;

            // Show filebrower
            string[] transferableExtensions = new string[] { "png", "jpg" };

            for (int i = 0; i < transferableExtensions.Length; i++)
            {
                // Turns "png" into ".png", the dotted lower-case form the filters and the
                // extension check compare against.
                transferableExtensions[i] = "." + transferableExtensions[i].ToLower(); ;
            }

            // Filter files
            SimpleFileBrowser.FileBrowser.SetFilters(true, transferableExtensions);
            // Filter files
            SimpleFileBrowser.FileBrowser.DisplayedEntriesFilter += (SimpleFileBrowser.FileSystemEntry entry) =>
            {
                // Directories always stay visible, so the user can navigate to the files.
                if (entry.IsDirectory)
                {
                    return true;
                }

                foreach (string transferableExtension in transferableExtensions)
                {
                    // The check uses Contains, not equality, so an extension passes if it contains
                    // ".png" or ".jpg" anywhere.
                    if (entry.Extension.Contains(transferableExtension))
                    {
                        return true;
                    }
                }

                return false;
            };


            // Single file selection, with no initial path or file name. A false result means the
            // dialog was not shown, and that is reported as a failure.
            if (!SimpleFileBrowser.FileBrowser.ShowLoadDialog(
                    OnSuccess,
                    OnCancel,
                    SimpleFileBrowser.FileBrowser.PickMode.Files,
                    false,
                    null,
                    null,
                    "Load",
                    "Select"
                ))
            {
                onFail?.Invoke("Error open file browser");
            }
        }

        void OnSuccess(string[] paths) {
            // Only the first selected path is passed on. An empty or null selection passes null.
            onComplete?.Invoke((paths != null && paths.Length > 0) ? paths[0] : null);
        }


        /// <summary>
        /// Cancelling does not invoke onComplete or onFail.
        /// </summary>
        void OnCancel() {
            
        }
    }
}
