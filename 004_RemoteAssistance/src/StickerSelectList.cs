/*
 * Builds one button per sticker prefab. Each button shows the prefab's sticker image and, when
 * clicked, tells the image editor to select that prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RemoteAssistance {
    public class StickerSelectList : MonoBehaviour {

        public GameObject buttonPrefab;
        public ImageEditorManager imageEditorManager;

        public List<GameObject> markerPrefabs = new List<GameObject>();

        private void Start() {

            foreach (GameObject go in markerPrefabs) {

                var newButton = Instantiate(buttonPrefab, transform);
                // Each foreach pass has its own go variable, so every listener keeps its own
                // prefab.
                newButton.GetComponent<Button>().onClick.AddListener(() => {
                    imageEditorManager.SelectMarkerType(go);
                });
                // Each prefab needs a Sticker component and an Image on its first child. The
                // sprite is shown on the button's first child.
                newButton.transform.GetChild(0).GetComponent<Image>().sprite =
                    go.GetComponent<Sticker>().GetStickerImage().sprite;
                newButton.transform.GetChild(0).GetComponent<Image>().type = Image.Type.Simple;
                newButton.transform.GetChild(0).GetComponent<Image>().preserveAspect = true;
            }
        }
    }
}
