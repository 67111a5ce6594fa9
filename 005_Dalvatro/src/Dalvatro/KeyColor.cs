/*
 * Editor row that shows a label and a color swatch, and opens the step inspector's color picker
 * for this row's ColorType. SetColor paints the swatch and shows the dark icon on light colors and
 * the light icon otherwise.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dorlenia;

namespace Dalvatro
{
    public class KeyColor : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text keyText;
        [SerializeField]
        private MaskableGraphic colorImage;
        [SerializeField]
        private GameObject iconLight;
        [SerializeField]
        private GameObject iconDark;

        public ColorType type;

        public void SetKey(string key)
        {
            keyText.text = key;
        }

        public void SetColor(Color color)
        {
            colorImage.color = color;
            bool isLightColor = IsLight(color);
            iconLight.SetActive(!isLightColor);
            iconDark.SetActive(isLightColor);
        }

        public void SetType(ColorType type)
        {
            this.type = type;
        }

        public Color GetColor()
        {
            return colorImage.color;
        }

        public void OnColorPicker()
        {
            // Passes the swatch's current color together with the type last given to SetType or
            // set in the scene.
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.OpenColorPicker(GetColor(), type);
        }

        private bool IsLight(Color color)
        {
            // A channel sum above 1.5 counts as light, and alpha is ignored. For example, (1,1,0)
            // sums to 2 and is light, while (1,0,0) sums to 1 and is dark.
            return color.r + color.g + color.b > 1.5f;
        }
    }
}
