using Dorlenia;
using Dorlenia.UI;
using UnityEngine;

public class InitializerDropdownAppLanguage_Dalvatro : InitializerDropdownAppLanguage
{
    protected override void OnChangeLanguage(int index)
    {
        // Stops the base class from quitting, so the popup below can offer a scene reload instead.
        quitAfterChange = false;
        base.OnChangeLanguage(index);

        // Pressing ok reloads the current scene and does not restart the whole process.
        PopupManager.GetPopup("MainPopup").Open("RESTART_APP_TO_CHANGE_LANGUAGE", PopupManager.PopupType.alert).AddEventHandler(PopupManager.PopupEventType.ok, GenericSettings<Dalvatro_AppSettings>.instance.ReloadCurrentScene);
    }
}
