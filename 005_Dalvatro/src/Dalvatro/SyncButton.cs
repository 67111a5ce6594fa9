/*
 * Makes the sync button interactable only while online, checking again on enable and on each
 * connection change. Pressing it starts a procedure list update.
 */
using UnityEngine;
using FrameS;
using TMPro;
using Dorlenia;

namespace Dalvatro
{
    [RequireComponent(typeof(AbstractButton))]
    public class SyncButton: MonoBehaviour
    {
        public AbstractButton contentSynchroniseButton;
        public TMP_Text contentSynchroniseText;

        private void OnEnable()
        {
            ContentSynchroniseUI();
            ConnectionManager.onConnectionChange += ContentSynchroniseUI;
        }

        private void OnDisable()
        {
            // Removing the handler here matches the subscription in OnEnable, so a disabled button
            // stops reacting to the static event.
            ConnectionManager.onConnectionChange -= ContentSynchroniseUI;
        }

        private void ContentSynchroniseUI()
        {
            contentSynchroniseButton.SetInteractable(!UserManager.instance.offlineMode);
        }

        public void ProceduresContentSynchronise()
        {
            // Called without arguments, so reloadQueues is false and the models page opens when
            // the update ends.
            SynchronizationManager.instance.UpdateProcedureList();
        }
    }
}
