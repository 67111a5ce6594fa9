// The operator's assistant selection (Dalvatro_AppSettings' select-assistant scene), loaded over home and kept across
// scenes (PersistentObject): the available assistants, whose button calls one, the call events (waiting popup, then
// the call scene when the assistant joins) and the back button.
using Dalvatro;
using Dorlenia.UI;
using RemoteAssistance;
using UnityEditor.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class SelectAssistantScene
    {
        public const string Name = "SelectAssistant";

        public static void Build(Scene scene)
        {
            var root = Ui.Add<PersistentObject>("SelectAssistant", null).gameObject;
            root.AddComponent<CreateCallEventsHandler>();
            var users = root.AddComponent<AvailableUsersManager>();
            Ui.Set(users, "noAssistantGo", Ui.Panel("NoAssistant", root.transform));
            Ui.Set(users, "container", Ui.Scroll("Assistants", root.transform).content);
            var assistant = Ui.Add<AvailableAssistantButton>("Assistant", Ui.Panel("Prefabs", root.transform, false).transform);
            Ui.Set(assistant, "label", Ui.Text("Name", assistant.transform));
            UnityEventTools.AddPersistentListener(assistant.gameObject.AddComponent<Button>().onClick, assistant.StartCall);
            Ui.Set(users, "availableUserPrefab", assistant);
            Ui.Button("Back", root.transform, root.AddComponent<BackButtonSelectAssistance>().OnClick);
            Shared.Popup<PopupInstanceTMPro>(RemoteAssistanceCallUI.RA_POPUP_GUID, root.transform);
        }
    }
}
