/*
 * Wraps a color picker with a transparency slider and text box, keeping alpha apart from the
 * picked color. The slider holds alpha times multiplier, so with the default of 100 an alpha of
 * 0.5 shows as 50. Each change is sent to the step inspector's ApplyColor through the editor
 * manager. InitPopup records the color present at opening so that Revert can restore and reapply
 * it.
 */
using Dorlenia;
using Dorlenia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Dalvatro
{
    public class PopupColorSelector : BasePreviewColor
    {
        [SerializeField] private ColorPicker colorPicker;
        [SerializeField] private Slider transparencySlider;
        [SerializeField] private MaskableGraphic transparencyImage;
        [SerializeField] private TMP_InputField transparencyInputField;
        private Color colAppliedBeforeOpeningPopupPicker;

        [SerializeField] private float multiplier = 100f;

        public void InitPopup(Color initialColor, bool enableTransparencySlider = true)
        {
            colAppliedBeforeOpeningPopupPicker = initialColor;
            transparencySlider.value = initialColor.a * multiplier;
            // The preview swatch starts with the full initial color; UpdateColor later gives it
            // the picked color as picks arrive.
            transparencyImage.color = initialColor;

            colorPicker.SetColor(initialColor);
            // When transparency is disabled the slider and box are hidden, and GetColor then keeps
            // the picker's own alpha.
            if (enableTransparencySlider)
            {
                EnableTransparencyForCurrentColor();
            }
            else
            {
                EnableTransparencySlider(false);
            }
        }

        protected override void UpdateColor()
        {
            // color is a nullable value from the base class; nothing is applied until it holds
            // one.
            if (color == null)
                return;
            Color colToApply = (Color)color;
            // Alpha here always comes from the slider, even when the slider is hidden; for
            // example, slider 40 gives a = 0.4.
            colToApply.a = transparencySlider.value / multiplier;
            transparencyImage.color = (Color)color;

            ApplyColor(colToApply);
        }

        public void Revert()
        {
            var colToApply = colAppliedBeforeOpeningPopupPicker;
            transparencySlider.value = colToApply.a * multiplier;
            transparencyImage.color = colToApply;
            colorPicker.SetColor(colToApply);

            ApplyColor(colToApply);
        }

        public Color GetColor()
        {
            Color colToApply = colorPicker.GetColor();

            if (transparencySlider.gameObject.activeSelf)
                colToApply.a = transparencySlider.value / multiplier;

            return colToApply;
        }

        public void OnChangeSliderTransparency()
        {
            // Format "##" rounds to a whole number (40.6 shows as 41) and shows 0 as empty text.
            transparencyInputField.text = transparencySlider.value.ToString("##");
            ApplyColor(GetColor());
        }

        public void OnChangeInputFieldTransparency()
        {
            //clamp values
            if (float.TryParse(transparencyInputField.text, out float newValue))
            {
                if (newValue < transparencySlider.minValue)
                {
                    newValue = transparencySlider.minValue;
                }
                else if (newValue > transparencySlider.maxValue)
                {
                    newValue = transparencySlider.maxValue;
                }

                transparencyInputField.text = newValue.ToString("##");
                transparencySlider.value = newValue;
            }
        }

        private void ApplyColor(Color colToApply)
        {
            SingleAccessPoint<EditorManager>.instance.editorManagerUi.stepInspector.ApplyColor(colToApply);
        }

        private void EnableTransparencyForCurrentColor()
        {
            // The slider is hidden while its value is set to the opening alpha and is shown again
            // afterwards.
            EnableTransparencySlider(false);
            transparencySlider.value = colAppliedBeforeOpeningPopupPicker.a * multiplier;
            EnableTransparencySlider(true);
        }

        private void EnableTransparencySlider(bool act)
        {
            transparencySlider.gameObject.SetActive(act);
            transparencyInputField.gameObject.SetActive(act);
        }
    }
}
