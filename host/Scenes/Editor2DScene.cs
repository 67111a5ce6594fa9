// The 2D editor scene (Dalvatro_AppSettings' editor scene), here with what the media library needs: the top bar, the
// main popup and the browser.
using UnityEngine.SceneManagement;

namespace Host.Scenes
{
    public static class Editor2DScene
    {
        public const string Name = "Editor2D";

        public static void Build(Scene scene)
        {
            Shared.EventSystem();
            Shared.Topbar();
            Shared.Popup<Dorlenia.UI.PopupInstanceTMPro>("MainPopup");
            MultimediaBrowserPanel.Build(Ui.Panel("Canvas").transform);
        }
    }
}
