// What most scenes hold, built from the project's classes: the event system, the popups PopupManager opens by
// name, the top bar and buttons wrapped as the project's AbstractButton.
using Dalvatro;
using Dorlenia.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Shared
    {
        public static EventSystem EventSystem() => Ui.Add<EventSystem>("EventSystem", null);

        public static UnityCanvasButton CanvasButton(string name, Transform parent, UnityAction onClick = null)
        {
            Button button = Ui.Button(name, parent, onClick);
            var wrapper = button.gameObject.AddComponent<UnityCanvasButton>();
            wrapper.button = button;
            return wrapper;
        }

        /// <summary>A button whose click, saved with it, reaches the copies made of the prefab it is part of (a row).</summary>
        public static UnityCanvasButton RowButton(string name, Transform parent, UnityAction onClick)
        {
            UnityCanvasButton button = CanvasButton(name, parent);
            UnityEditor.Events.UnityEventTools.AddPersistentListener(button.button.onClick, onClick);
            return button;
        }

        /// <summary>A popup that registers under its guid when the scene wakes: a message, an input field, a progress
        /// bar and the Yes, No, Ok and Close buttons.</summary>
        public static T Popup<T>(string guid, Transform parent = null) where T : PopupInstanceTMPro
        {
            var popup = Ui.Set(Ui.Add<T>(guid, parent), "GUID", guid);
            popup.text = Ui.Text("Message", popup.transform);
            popup.inputField = Ui.Input("PopupInput", popup.transform);
            popup.progressBar = Ui.Add<CircularProgressBar>("Progress", popup.transform);
            popup.progressBar.cooldown = popup.progressBar.gameObject.AddComponent<Image>();
            popup.buttonYes = Ui.Button("Yes", popup.transform, popup.Yes).gameObject;
            popup.buttonNo = Ui.Button("No", popup.transform, popup.No).gameObject;
            popup.buttonOk = Ui.Button("Ok", popup.transform, popup.Ok).gameObject;
            popup.buttonDelete = Ui.Button("Close", popup.transform, popup.Delete).gameObject;
            return popup;
        }

        /// <summary>The top bar; with the home pages' assistant, the AI button that opens it.</summary>
        public static Topbar Topbar(AbstractAiManager assistant = null)
        {
            var bar = Ui.Add<Topbar>("Topbar", null);
            Ui.Set(bar, "logoImage", Ui.Add<Image>("Logo", bar.transform));
            Ui.Set(bar, "moduleName", Ui.Text("Title", bar.transform));
            Ui.Set(bar, "connectionImage", Ui.Add<Image>("Connection", bar.transform));
            Ui.Set(bar, "connectionStatusText", Ui.Text("ConnectionStatus", bar.transform));
            Ui.Set(bar, "homeButton", CanvasButton("HomeButton", bar.transform, bar.OnClickHome));
            if (assistant != null) Ui.Set(bar, "aiButton", CanvasButton("AiButton", bar.transform, assistant.InitProcedureAssistant));
            return bar;
        }
    }
}
