// What most scenes hold, built from the project's classes: the event system, the popups PopupManager opens by
// name, the top bar, buttons wrapped as the project's AbstractButton and the microphone chooser.
using Dalvatro;
using Dorlenia.UI;
using EnhancedUI.EnhancedScroller;
using FrameS;
using UnityEditor.Events;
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

        /// <summary>The microphone chooser (AudioOptions): its button opens the list of microphones, whose buttons choose one.</summary>
        public static AudioOptions Microphones(Transform parent)
        {
            var options = Ui.Add<AudioOptions>("AudioOptions", parent);
            Ui.Set(options, "selectedMicText", Ui.Text("Microphone", Ui.Button("MicrophoneButton", options.transform, options.ToggleDropdown).transform));
            Ui.Set(Ui.Set(options, "openArrow", Ui.Panel("OpenArrow", options.transform)), "closeArrow", Ui.Panel("CloseArrow", options.transform));
            GameObject list = Ui.Scroll("MicrophoneList", options.transform).gameObject;
            Ui.Set(options, "dropdownContainer", list);
            var item = Ui.Add<MicrophoneItem>("MicrophoneItem", Ui.Panel("Prefabs", options.transform, false).transform);
            foreach (string state in new[] { "Idle", "Selected" })
            {
                Button button = Ui.Button("button" + state, item.transform);
                UnityEventTools.AddPersistentListener(button.onClick, item.OnSelectMicrophone);
                Ui.Set(Ui.Set(item, "button" + state, button.gameObject), "text" + state, Ui.Text("text" + state, button.transform));
            }
            var scroller = list.AddComponent<MicrophoneScroller>();
            Ui.Set(Ui.Set(Ui.Set(scroller, "audioOptions", options), "microphoneItemPrefab", item), "enhancedScroller", list.AddComponent<EnhancedScroller>());
            return Ui.Set(options, "microphoneScroller", scroller);
        }
    }
}
