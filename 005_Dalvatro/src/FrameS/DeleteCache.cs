/*
 * Deletes the app's persistent data folder after the user confirms on the main popup. The yes
 * handler builds a chain that deletes the folder on a DelegateThread and then runs AfterWait.
 * AfterWait saves the config file and shows a final alert, whose OK closes the parent panel and
 * raises onCacheDeleted.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Dorlenia;
using Dorlenia.ExtendGameObjects;
using Dorlenia.UI;
using UnityEngine.Events;

namespace FrameS
{
    public class DeleteCache : MonoBehaviour
    {
        public AbstractPanel parentPanel;
        public UnityEvent onCacheDeleted;

        public void deleteCache()
        {
            PopupManager.mainPopup.yesAction += ConfirmingDeleteCache;
            PopupManager.mainPopup.Open("DELETE_CACHE_MESSAGE", PopupManager.PopupType.choice);
        }

        private void ConfirmingDeleteCache()
        {
            SerialCoroutine coroutineChain = new SerialCoroutine();
            coroutineChain.AddChildCoroutine(new DelegateThread(() =>
            {
                if (Directory.Exists(GenericSettings<Configuration>.instance.persistentAppPath))
                {
                    // The recursive flag removes the folder together with all its files and
                    // subfolders.
                    Directory.Delete(GenericSettings<Configuration>.instance.persistentAppPath, true);
                }
            }));
            coroutineChain.AddChildCoroutine(new DelegateCoroutine(AfterWait, 1f));
            // The waiting popup is opened before the chain starts, and AfterWait later opens the
            // alert on the same popup.
            PopupManager.mainPopup.Open("GENERIC_WAIT", PopupManager.PopupType.waiting);
            coroutineChain.Run();

        }

        void AfterWait()
        {
            GenericSettings<Configuration>.instance.SaveConfigFile();
            PopupManager.mainPopup.okAction += CacheDeleted;
            PopupManager.mainPopup.Open("CACHE_DELETED_MESSAGE", PopupManager.PopupType.alert);

        }


        private void CacheDeleted()
        {
            if (parentPanel != null) parentPanel.Close();
            onCacheDeleted?.Invoke();
        }
    }
}
