// The home scene (Dalvatro_AppSettings' home scene): the page manager with the home page, which the
// synchronization manager opens, the logout, remote-assistance and troubleshooting buttons, the top bar and the main
// popup.
using System.Collections.Generic;
using Dalvatro;
using Dorlenia.UI;
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static class HomeScene
    {
        public const string Name = "Home";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            Shared.Topbar();
            var pages = Ui.Add<PageManager>("PageManager", null);
            var home = Ui.Add<HomePage>("Home", pages.transform);
            Ui.Set(pages, "pages", new List<Page> { home });
            Ui.Add<SynchronizationManager>("SynchronizationManager", null);
            var logout = Shared.CanvasButton("Logout", home.transform).gameObject.AddComponent<LogoutButtonDalvatro>();
            logout.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(logout.Logout);
            MenuButton<RemoteAssistanceButton>("RemoteAssistance", home.transform);
            Ui.Set(MenuButton<TroubleShootingButton>("Troubleshooting", home.transform), "troubleShootingScene", TroubleshootingScene.Name);
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
        }

        /// <summary>A menu option on its button, which the option enables and whose click it takes.</summary>
        static T MenuButton<T>(string name, UnityEngine.Transform parent) where T : AbstractMenuOptionButton
        {
            UnityCanvasButton button = Shared.CanvasButton(name, parent);
            var option = Ui.Set(button.gameObject.AddComponent<T>(), "mainButton", button);
            button.button.onClick.AddListener(option.OnClick);
            return option;
        }
    }
}
