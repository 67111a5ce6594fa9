/*
 * Defines the contract for a multimedia browser panel: open, close, clear and refresh its list,
 * mark an entry's availability, and expose an onClose event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Dalvatro
{
    public abstract class MultimediaUIAbstract : MonoBehaviour
    {
        public UnityEvent onClose;

        public abstract void Open();

        public abstract void Close();

        public abstract void ClearList();

        public abstract void EntryAvailability(MultimediaData multimediaData, bool available);

        public abstract void RefreshList(string fileNameToSelect = null);
    }
}
