using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Dorlenia.UI {

/// <summary>
/// Static registry of every live popup, keyed by its id. It is filled by PopupInstance.Awake and
/// emptied by OnDestroy.
/// </summary>
public static class PopupManager {
    public const string MAIN_POPUP_GUID = "MainPopup";

    public static bool isMainPopupAvailable {
        get { return allPopups.ContainsKey(MAIN_POPUP_GUID); }
    }

    public static PopupInstance mainPopup {
        get { return GetPopup(MAIN_POPUP_GUID); }
    }

    [System.Obsolete("Available only for backward compatibility, in new projects use isMainPopupAvailable instead")]
    public static bool instanceIsValid {
        get { return allPopups.ContainsKey(MAIN_POPUP_GUID); }
    }

    [System.Obsolete("Available only for backward compatibility, in new projects use mainPopup or GetPopup() instead")]
    public static PopupInstance instance {
        get { return GetPopup(MAIN_POPUP_GUID); }
    }

    /// <summary>
    /// Returns a popup with the specified guid.
    /// If it does not exist, falls back to the main popup or to the first available one.
    /// </summary>
    public static PopupInstance GetPopup(string guid = MAIN_POPUP_GUID) {
        // null or "" means the main popup.
        if(string.IsNullOrEmpty(guid)) guid = MAIN_POPUP_GUID;
        if(allPopups.ContainsKey(guid)) {
            return allPopups[guid];
        } else {
            // if a popup with the required guid does not exists but we've at least one popup, we try to recover things
            if(allPopups.Count > 0) {
                if(allPopups.ContainsKey(MAIN_POPUP_GUID)) {
                    Debug.LogWarning("Popup with guid " + guid + " not found, using MainPopup as a workaround...");
                    return allPopups[MAIN_POPUP_GUID];
                }

                Debug.LogError("Neither popup with guid " + guid + " or MainPopup found, using the first available one as a workaround...");
                return allPopups.FirstOrDefault().Value;
            } else {
                // This throws only when no popup is registered at all.
                throw new System.Exception("No popup available in the scene");
            }
        }
    }

    /// <summary>
    /// Checks if a popup with the specified guid is registered
    /// </summary>
    public static bool PopupExists(string guid) {
        // Unlike GetPopup, this has no fallback and does not treat null as the main popup. A null
        // id throws.
        return allPopups.ContainsKey(guid);
    }
    
    public static bool AnyPopupIsOpen() { return allPopups.Values.Any(x => x.IsOpen()); }

    private static Dictionary<string, PopupInstance> allPopups = new Dictionary<string, PopupInstance>();

    /// <summary>
    /// Used by the popup itself to register it in the manager at the start of the application
    /// </summary>
    public static void _internal_RegisterPopup(PopupInstance popupInstance) {
        if(popupInstance == null) {
            Debug.LogError("popupInstance == null in PopupManager.RegisterPopup");
            return;
        }
        // The first popup registered under an id wins. Later ones log an error and stay
        // unregistered.
        if(allPopups.ContainsKey(popupInstance.guid)) {
            Debug.LogError("A popup with guid " + popupInstance.guid + " is alredy registered into the PopupManager");
            return;
        }
        allPopups.Add(popupInstance.guid, popupInstance);
    }

    /// <summary>
    /// Used by the popup itself to unregister when it's destroyed
    /// </summary>
    public static void _internal_UnregisterPopup(PopupInstance popupInstance) {
        if(popupInstance == null) {
            Debug.LogError("popupInstance == null in PopupManager.UnregisterPopup");
            return;
        }
        if(allPopups.ContainsKey(popupInstance.guid)) {
            allPopups.Remove(popupInstance.guid);
        } else {
            Debug.LogError("Popup with guid " + popupInstance.guid + " not found in the PopupManager");
        }
    }

    // other stuff ---------------

    public enum PopupType {
        alert,
        choice,
        progress,
        waiting,
        multiple,
        input
    }

    public enum PopupEventType {
        yes,
        no,
        ok,
        delete,
        opened,
        closed
    }
}
}
