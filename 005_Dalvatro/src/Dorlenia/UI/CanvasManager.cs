/*
 * Finds the canvas to treat as the main one: the first canvas tagged MainCanvas wins, otherwise
 * the screen-space-overlay canvas with the highest renderOrder, or null if there is none.
 */
using UnityEngine;

namespace Dorlenia.UI {
    public static class CanvasManager {
        
        public static Canvas FindMainCanvas() {
            Canvas[] allCanvas = GameObject.FindObjectsOfType<Canvas>();

            foreach(var c in allCanvas) {
                if(c.tag == "MainCanvas") {
                    return c;
                }
            }

            // Starting at -1 lets a canvas with renderOrder 0 be chosen; on ties the first one
            // found stays.
            int foundOrder = -1;
            Canvas result = null;
            foreach(var c in allCanvas) {
                if(c.renderMode == RenderMode.ScreenSpaceOverlay) {
                    if(c.renderOrder > foundOrder) {
                        foundOrder = c.renderOrder;
                        result = c;
                    }
                }
            }

            return result;
        }
    }
}
