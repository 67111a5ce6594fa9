/*
 * Lets the user pick a media file and applies it to the engine's current step. Picking an entry
 * either downloads it at once or first asks for confirmation with the file size. Selecting a file
 * raises onSelected with its clean name. SelectDelegate then classifies that name as video or
 * image and calls EditorManager.EditMultimediaCommand. The UI and the download handler are
 * optional, and each call checks them for null.
 */
using Dalvatro;
using FrameS;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;
using SimpleFileBrowser;
using Dorlenia.UI;
namespace Dalvatro
{
    public class MultimediaBrowser : SingleAccessPoint<MultimediaBrowser>
    {
        [SerializeField]
        MultimediaUIAbstract multimediaUI;

        [SerializeField]
        MultimediaHandler handler;

        public override void Awake()
        {
            base.Awake();
            if (multimediaUI != null)
            {
                // The list UI refreshes when onListFinishedLoading is raised.
                onListFinishedLoading+= multimediaUI.RefreshList;
            }

            // Any selection is routed into the editor through this handler.
            onSelected += SelectDelegate;
        }

        void SelectDelegate(string multimediaFileName)
        {
            if (string.IsNullOrEmpty(multimediaFileName))
            {
                Debug.LogError("Null or Empty multimedia name");
                return;
            }
            MultimediaType type = MultimediaTypeUtils.GetType(multimediaFileName);
            SingleAccessPoint<EditorManager>.instance.EditMultimediaCommand(ProcedureManager.instance.engine.curStep, type, multimediaFileName);
        }
        public void Open()
        {
            if (multimediaUI != null)
                multimediaUI.Open();
        }
        public void Close()
        {
            onClose?.Invoke();
        }
        public void OnSelectMultimedia(MultimediaData multimediaData, bool skipRequestToDownload = false)
        {
            LazyCreateSingleton<StatusHolder>.instance.procedureDirty = true;
            // A file that exists and is up to date in the shared path, or a skipped request, is
            // passed straight to the handler. Otherwise a choice popup shows the size, and its yes
            // action starts the download.
            if (skipRequestToDownload == true || multimediaData.fileEntry.ExistsAndIsUpdated(Configuration.instance.sharedPath))
            {
                if (handler != null)
                handler.DownloadMultimedia(multimediaData);
            } else
            { 
                // POPUP
                PopupManager.mainPopup.yesAction += delegate ()
                {
                    if (handler != null)
                    handler.DownloadMultimedia(multimediaData);
                };
              

                PopupManager.mainPopup.Open($"The selected file is available to download ({NumberFormatUtility.PrettyFormatByteSize(multimediaData.fileEntry.file_size)}). Do you want to proceed?", PopupManager.PopupType.choice);
            }
        }
        public void SelectMultimedia(MultimediaData multimediaData)
        {
            //close to return value back
            onSelected?.Invoke(multimediaData.fileEntry.cleanName);
            if (multimediaUI != null)
                multimediaUI.Close();
            else
                Close();
        }

        public void RefreshListRemote(string fileNameToSelect = null)
        {
            if (handler != null)
            handler.RefreshListRemote(fileNameToSelect);
        }

        public void ClearList()
        {
            if (multimediaUI != null)
                multimediaUI.ClearList();
        }

        public void EntryAvailability(MultimediaData multimediaData, bool available)
        {
            if (multimediaUI != null)
                multimediaUI.EntryAvailability(multimediaData, available);
        }

        public SerializableFileList remoteFileList;

        public delegate void StringFunc(string returnValue);
        public delegate void VoidFunc();

        public VoidFunc onClose;
        public StringFunc onSelected;
        /// <summary>
        /// Receives a string when the list has loaded. Awake hooks the UI's RefreshList to it.
        /// </summary>
        public StringFunc onListFinishedLoading;
    }
}
