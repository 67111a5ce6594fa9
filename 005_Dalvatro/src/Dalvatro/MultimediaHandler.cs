/*
 * Loads the multimedia file list and downloads a chosen file for display. RefreshListRemote fills
 * MultimediaBrowser.remoteFileList in one of two ways: from the shared folder on disk in offline
 * mode, or through a login and a RemoteFileListRequest. It then reports through
 * onListFinishedLoading, passing the pending name on success, or clearing the list and passing
 * null on failure. DownloadMultimedia chains an optional download and, for non-image files when
 * encryption is on, a decryption step. It then marks the entry available and selects it.
 */
using FrameS;
using System.IO;
using System.Linq;
using UnityEngine;
using Dorlenia;
using Dorlenia.HTTP;
using Dorlenia.UI;

namespace Dalvatro
{
    public class MultimediaHandler : MonoBehaviour
    {
        /// <summary>
        /// Kept across the asynchronous request so that LoadSuccess can pass it on; it is cleared
        /// after one delivery.
        /// </summary>
        private string fileNameToSelect;
        
        public void RefreshListRemote(string fileNameToSelect = null)
        {
            this.fileNameToSelect = fileNameToSelect;
            
            // Creates the shared folder up front, so the offline scan has a folder to read even
            // when none existed yet.
            if (!Directory.Exists(GenericSettings<Configuration>.instance.sharedPath))
            {
                Directory.CreateDirectory(GenericSettings<Configuration>.instance.sharedPath);
            }

            if (LazyCreateSingleton<UserManager>.instance.offlineMode)
            {
                // Offline, the list is built from files on disk and sorted by clean name, the same
                // order RemoteFileListRequest gives the online list. LoadSuccess then runs at
                // once, with no request.
                var files = new GetOfflineFilesInfo(GenericSettings<Configuration>.instance.sharedPath, 0).GetContent();
                files.list = files.list.OrderBy(e => e.cleanName).ToList();
                SingleAccessPoint<MultimediaBrowser>.instance.remoteFileList = files;
                LoadSuccess();
            }
            else
            {
                var seriCo = new SerialCoroutine();
                seriCo.AddChildCoroutine(new LoginRequest(""));
                // When this request succeeds it has already stored its sorted list in
                // MultimediaBrowser.remoteFileList, so LoadSuccess only reports the result.
                seriCo.AddChildCoroutine(new RemoteFileListRequest());
                seriCo.successEvent += LoadSuccess;
                seriCo.failureEvent += LoadFailed;
                seriCo.Run();
            }
        }

        /// <summary>
        /// Clears the browser's list and reports null instead of the pending name.
        /// </summary>
        private void LoadFailed(int errorCode, string errorMsg)
        {
            Debug.Log("Multimedia file list refresh error: " + errorMsg);
            PopupManager.mainPopup.Open("Error while loading multimedia files. The multimedia list will be cleared", PopupManager.PopupType.alert);
            SingleAccessPoint<MultimediaBrowser>.instance.ClearList();
            SingleAccessPoint<MultimediaBrowser>.instance.onListFinishedLoading?.Invoke(null);
        }

        private void LoadSuccess()
        {
            Debug.Log("Multimedia file list refresh success");
            SingleAccessPoint<MultimediaBrowser>.instance.onListFinishedLoading?.Invoke(fileNameToSelect);

            fileNameToSelect = null;
        }

        public void DownloadMultimedia(MultimediaData multimediaData)
        {
            var seriCo = new SerialCoroutine();
            // Returns null when the local copy is already current, and then no download step is
            // added.
            var downloadProvider = GetDownloader(multimediaData.fileEntry);
            if (downloadProvider != null)
            {
                seriCo.AddChildCoroutine(downloadProvider);
            }

            string multimediaFileName = multimediaData.fileEntry.cleanName;
            // Images skip decryption. Other types are decrypted from the shared folder into the
            // temporary shared folder, and this step runs after the download so it works on the
            // fresh file.
            if (ConfigurationManager.useEncryption && !MultimediaTypeUtils.IsFileOfType(multimediaFileName, MultimediaType.IMAGE))
            {
                string sharedFilePath = Path.Combine(GenericSettings<Configuration>.instance.sharedPath, multimediaFileName);
                string tempShareFilePath = Path.Combine(GenericSettings<Configuration>.instance.tempSharedPath, multimediaFileName);

                DecryptFileThread decryptFileThread = new DecryptFileThread(sharedFilePath, tempShareFilePath);
                seriCo.AddChildCoroutine(decryptFileThread);
            }

            // On success the progress popup closes, the entry is marked available, which redraws
            // its row, and the entry is then selected.
            seriCo.successEvent += delegate
            {
                PopupManager.mainPopup.Close();
                SingleAccessPoint<MultimediaBrowser>.instance.EntryAvailability(multimediaData, true);
                SingleAccessPoint<MultimediaBrowser>.instance.SelectMultimedia(multimediaData);
            };

            seriCo.failureEvent += delegate (int errorCode, string errorMsg)
            {
                Debug.LogError(errorMsg);
                PopupManager.mainPopup.Open("An error occurred downloading this content", PopupManager.PopupType.alert);
            };

            // The popup opens before Run and takes the chain as its percentage source, so its
            // progress covers both download and decryption.
            PopupManager.mainPopup.Open("Wait while downloading the file", PopupManager.PopupType.progress);
            PopupManager.mainPopup.setPercentageProvider(seriCo);
            seriCo.Run();
        }

        /// <summary>
        /// Checks the copy in the shared folder first. Only a missing or outdated file gets a
        /// SharedFileDownloader, with autoRelog passed through.
        /// </summary>
        private BaseCoroutine GetDownloader(SerializableFileListEntry fileEntry, bool autoRelog = true)
        {
            if (fileEntry.ExistsAndIsUpdated(GenericSettings<Configuration>.instance.sharedPath, false, false))
            {
                Debug.Log("File available");
                return null;
            }
            return new SharedFileDownloader(fileEntry, autoRelog,true) { weight = 9f };
        }
    }
}
