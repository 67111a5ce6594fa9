/*
 * Main menu page. On opening, it sets the top bar title, hides the home and AI buttons there, and
 * puts the home top area into non-procedure mode with the home message. Each singleton is touched
 * only when instanceIsValid.
 */
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using Dorlenia;
using Dorlenia.Services;
using Dorlenia.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Dalvatro
{
    public class HomePage : Page
    {
        public override void JustOpened()
        {
            if (SingleAccessPoint<Topbar>.instanceIsValid)
            {
                SingleAccessPoint<Topbar>.instance.SetTitle(TextManager.Translate("MAIN_MENU"));

                SingleAccessPoint<Topbar>.instance.EnableHome(false);
                SingleAccessPoint<Topbar>.instance.ShowAiIfAvailable(false);
            }
            if (SingleAccessPoint<HomeTopArea>.instanceIsValid)
            {
                SingleAccessPoint<HomeTopArea>.instance.SetMessage(TextManager.Translate("HOME_MESSAGE"));
                SingleAccessPoint<HomeTopArea>.instance.SetMode(false);
            }
        }

        /// <summary>
        /// Opens the contact page in the system browser.
        /// </summary>
        public void OnContactUs()
        {
            Application.OpenURL("https://www.company.example/contact-us/");
        }
    }
}
