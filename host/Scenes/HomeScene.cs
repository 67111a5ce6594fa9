// The home scene (Dalvatro_AppSettings' home scene): the page manager with the home page, which the
// synchronization manager opens, the logout button, the top bar and the main popup.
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
            Shared.Popup<PopupInstanceTMPro>("MainPopup");
        }
    }
}
