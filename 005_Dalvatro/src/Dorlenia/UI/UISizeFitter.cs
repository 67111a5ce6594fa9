/*
 * Resizes its RectTransform every frame to the sum of its direct children's sizes, on each axis
 * set to PreferredSize or MinSize. An axis left Unconstrained keeps its size. Each child
 * contributes its LayoutElement value when one applies, and otherwise its sizeDelta. Both axes are
 * summed, so a vertical stack with horizontal fit grows as wide as all children together, not just
 * as wide as the widest child.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    [AddComponentMenu("Dorlenia/UI/Utils/UISizeFitter")]
    [RequireComponent(typeof(RectTransform))]
    public class UISizeFitter : MonoBehaviour {
    
        public ContentSizeFitter.FitMode horizontalFit;
        public ContentSizeFitter.FitMode verticalFit;
    
        RectTransform rectTransform;
    
        void Awake() {
            rectTransform = GetComponent<RectTransform>();
        }
        /// <summary>
        /// A LayoutElement that is ignored, or whose preferredWidth is 0, is passed over in favor
        /// of sizeDelta.x.
        /// </summary>
        float GetPreferredSizeX(RectTransform rect) {
            LayoutElement layout = rect.GetComponent<LayoutElement>();
            if(layout!=null && !layout.ignoreLayout && layout.preferredWidth != 0) {
                return layout.preferredWidth;
            } else{
                return rect.sizeDelta.x;
            }
        }
        /// <summary>
        /// Same rule as the width version, applied to preferredHeight and sizeDelta.y.
        /// </summary>
        float GetPreferredSizeY(RectTransform rect) {
            LayoutElement layout = rect.GetComponent<LayoutElement>();
            if(layout!=null && !layout.ignoreLayout && layout.preferredHeight != 0) {
                return layout.preferredHeight;
            } else{
                return rect.sizeDelta.y;
            }
        }
    
        /// <summary>
        /// Returns the larger of minWidth and sizeDelta.x, so minWidth can only raise a child's
        /// contribution; for example, minWidth 80 with sizeDelta.x 50 gives 80.
        /// </summary>
        float GetMinSizeX(RectTransform rect) {
            LayoutElement layout = rect.GetComponent<LayoutElement>();
            if(layout!=null && !layout.ignoreLayout && layout.minWidth > rect.sizeDelta.x) {
                return layout.minWidth;
            } else{
                return rect.sizeDelta.x;
            }
        }
        float GetMinSizeY(RectTransform rect) {
            LayoutElement layout = rect.GetComponent<LayoutElement>();
            if(layout!=null && !layout.ignoreLayout && layout.minHeight > rect.sizeDelta.y) {
                return layout.minHeight;
            } else{
                return rect.sizeDelta.y;
            }
        }
        void Update() {
            Vector2 newSize = rectTransform.sizeDelta;
        
            switch(horizontalFit) {
            // The fitted axis is reset to 0 so the loop below can sum into it; two children of
            // widths 40 and 60 then give a width of 100.
            case ContentSizeFitter.FitMode.PreferredSize: newSize.x = 0; break;
            case ContentSizeFitter.FitMode.MinSize: newSize.x = 0; break;
            }
            switch(verticalFit) {
            case ContentSizeFitter.FitMode.PreferredSize: newSize.y = 0; break;
            case ContentSizeFitter.FitMode.MinSize: newSize.y = 0; break;
            }
        
            // Only direct children are counted, inactive ones included.
            for(int i=0; i<transform.childCount; i++) {
                RectTransform child = transform.GetChild(i).GetComponent<RectTransform>();
                if(child != null) {
                    switch(horizontalFit) {
                    case ContentSizeFitter.FitMode.PreferredSize: newSize.x += GetPreferredSizeX(child); break;
                    case ContentSizeFitter.FitMode.MinSize: newSize.x += GetMinSizeX(child); break;
                    }
                    switch(verticalFit) {
                    case ContentSizeFitter.FitMode.PreferredSize: newSize.y += GetPreferredSizeY(child); break;
                    case ContentSizeFitter.FitMode.MinSize: newSize.y += GetMinSizeY(child); break;
                    }
                }
            }
        
            // This runs every Update, so the size keeps tracking the children; sizeDelta equals
            // the size only when the anchors don't stretch.
            rectTransform.sizeDelta = newSize;
        }
    }
}
