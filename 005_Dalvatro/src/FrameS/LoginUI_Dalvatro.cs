/*
 * Extends the login UI so two optional images follow its show and hide calls. After a successful
 * login it goes to the home screen, and once startup is done it refreshes the top bar's connection
 * image if a top bar exists.
 */
using UnityEngine;
using Dorlenia;
using Dorlenia.UI;

namespace FrameS
{
    public class LoginUI_Dalvatro : LoginUI {
        [SerializeField]
        UnityEngine.UI.Image loginBackground;
        [SerializeField]
        UnityEngine.UI.Image loginImage;
        public override void ShowUI(){
            base.ShowUI();
            // Each image is optional and null-checked in both ShowUI and HideUI.
            if (loginBackground != null) {
                loginBackground.enabled = true;
            }
            if (loginImage != null) {
                loginImage.enabled = true;
            }
        }

        public override void HideUI() {
            base.HideUI();
            if (loginBackground != null) {
                loginBackground.enabled = false;
            }
            if (loginImage != null) {
                loginImage.enabled = false;
            }
        }

        public override void UpdateUIAfterLoginSuccess()
        {
            base.UpdateUIAfterLoginSuccess();
            // Navigation to home runs after the base success handling.
            GenericSettings<Dalvatro_AppSettings>.instance.GotoHome();
        }

        public override void OnStartupDone(){
            base.OnStartupDone();
            if (SingleAccessPoint<Topbar>.instanceIsValid){
                SingleAccessPoint<Topbar>.instance.UpdateConnectionImage();
            }
        }
    }
}
