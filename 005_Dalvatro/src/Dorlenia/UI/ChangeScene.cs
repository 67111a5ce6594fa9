/*
 * Button handler that leaves the current scene, optionally fading first, then loading targetScene
 * either directly or through a LoadSceneCoroutine whose progress feeds a progress popup.
 * BeginSceneChange picks the fader, then blackCourtain, then no fade at all, and FinishChangeScene
 * runs when the chosen fade raises fadeEnded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Dorlenia.UI;

namespace Dorlenia.UI {
    [AddComponentMenu("Dorlenia/UI/Buttons/ChangeScene")]
    public class ChangeScene : MonoBehaviour {
        [Scene] public string targetScene;
        [Tooltip("text key to show in the Popup during async scene load")]
        public string loadingText = "Loading";
        [Space]
        public bool asyncLoadScene = false;
        [Space]
        public Fader fader;
        public Fader blackCourtain;
        public bool autoSearchFader = true;

        public virtual void Clicked() {
            BeginSceneChange();
        }

        public void BeginSceneChange() {
            // A Fader on this object or its parents is looked up only when none is assigned.
            if(autoSearchFader && fader == null) {
                fader = GetComponentInParent<Fader>();
            }

            if(fader != null) {
                // The handler is attached before the fade starts, so FinishChangeScene runs once
                // fadeEnded fires.
                fader.fadeEnded += FinishChangeScene;
                fader.FadeOut();
            } else if(blackCourtain != null) {
                blackCourtain.fadeEnded += FinishChangeScene;
                blackCourtain.FadeIn();
            } else {
                FinishChangeScene();
            }
        }

        void FinishChangeScene() {
            if(asyncLoadScene) {
                var loadSceneCoroutine = new LoadSceneCoroutine(targetScene);
                // The progress popup is shown only when the main popup is available; the load runs
                // either way.
                if(PopupManager.isMainPopupAvailable) {
                    PopupManager.GetPopup("MainPopup").Open(loadingText, PopupManager.PopupType.progress, true).setPercentageProvider(loadSceneCoroutine);
                }
                loadSceneCoroutine.Run(false);
            } else {
                SceneManager.LoadScene(targetScene);
            }
        }
    }
}
