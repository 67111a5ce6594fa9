/*
 * Builds a breadcrumb row inside a layout group, one button per folder in a path, with optional
 * separators between buttons. SetPath clears the previous children and rebuilds the row; each
 * button's click calls SetPath with the path up to its own folder, which shortens the row, and
 * then raises pathChangedEvent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    [RequireComponent(typeof(HorizontalOrVerticalLayoutGroup))]
    public class ClickableUiPath : MonoBehaviour {
        [Tooltip("prefab for the folder button, required, must include at least one Text")]
        public Button folderButtonPrefab;
        [Tooltip("prefab for the separator element, not interactable, optional")]
        public RectTransform separatorPrefab;
        public VoidEvent pathChangedEvent;

        public string curPath {get; private set;}

        public void SetPath(string path) {
            // GetComponentsInChildren also returns this object's own RectTransform, which is
            // skipped so only descendants are destroyed; Destroy takes effect at the end of the
            // frame.
            foreach(RectTransform child in GetComponentsInChildren<RectTransform>()) {
                if(child.transform != transform) {
                    Destroy(child.gameObject);
                }
            }

            bool first =true;
            string testPath = "";

            //split path in folder structure hierarchy
            foreach(var part in IOUtility.EnumerateSplitFolders(path)) {
                //Add a separator to next element if not first element
                if(!first && separatorPrefab != null) {
                    Instantiate(separatorPrefab, transform);
                }

                // testPath grows part by part, so the third button holds the first three parts
                // combined.
                testPath = IOUtility.PathCombine(testPath, part);
                // A per-iteration copy is captured so each listener keeps its own path instead of
                // the final value of testPath.
                string delegatePath = testPath;
                var button = Instantiate(folderButtonPrefab, transform);
                button.onClick.AddListener(()=>ClickedPath(delegatePath));
                var t = button.GetComponentInChildren<Text>();
                if(t != null) {
                    t.text = part;

                    var tl = button.GetComponentInChildren<TextTranslator>();
                    if(tl!=null) {
                        tl.Translate();
                    }
                }
                first=false;
            }

            // curPath ends as all parts combined, matching the last button's target.
            curPath = testPath;
        }

        void ClickedPath(string newPath) {
            SetPath(newPath);
            if(pathChangedEvent != null) {
                pathChangedEvent();
            }
        }
    }
}
