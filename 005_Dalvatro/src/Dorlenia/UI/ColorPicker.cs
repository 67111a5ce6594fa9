/*
 * Keeps a hue strip, a saturation/brightness area, a colour preview and up to two hex text fields
 * (legacy and TextMeshPro) showing one colour. Start wires the parts through NotifyParam
 * valueChanged events: a hue change goes to SetHue, which forwards it to the saturation/brightness
 * selector or, when that is absent, pushes the pure hue to the preview and text. That selector's
 * colour param drives the preview through SetColorProvider and also rewrites the hex text. Typed
 * hex flows the other way through ValidateInputField, SetColorFromInputField and SetColor.
 * Finished drags and SetColor raise endDragEvent with GetColor, and every part is optional and
 * null-checked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Dorlenia.ExtendColors;
using Color = UnityEngine.Color;

namespace Dorlenia.UI
{
    public class ColorPicker : MonoBehaviour
    {
        public SelectHue hueSelector;
        public SelectSaturationBrightness saturationBrightnessSelector;
        public BasePreviewColor preview;

        [UnityEngine.Header("Input field")]
        public InputField input;

        [UnityEngine.Header("TMPro Input field")]
        public TMP_InputField TMPRO_input;

        [ConditionalHide("input", true)]
        [Tooltip("Include the # character in input field text")]
        public bool showPoundInInputField = true;
        [ConditionalHide("input", true)]
        [Tooltip("Include the alpha value in input field text")]
        public bool showAlphaInInputField;

        /// <summary>
        /// Signature of endDragEvent; listeners receive the colour from GetColor when a selector
        /// finishes a drag or when SetColor runs.
        /// </summary>
        public delegate void ColorEventHandler ( Color val );
        public ColorEventHandler endDragEvent;

        private void Start ()
        {
            if (hueSelector != null)
            {
                hueSelector.hue.valueChanged += SetHue;
                hueSelector.endDragEvent += FireDragEvent;
            }
            if (saturationBrightnessSelector != null)
            {

                saturationBrightnessSelector.endDragEvent += FireDragEvent;
            }
            // The preview shares the selector's colour param rather than a copy of its value, so
            // it follows every later change of that param without further calls from here.
            if (preview != null && saturationBrightnessSelector != null)
                preview.SetColorProvider(saturationBrightnessSelector.color);

            if (input != null)
            {
                input.onEndEdit.AddListener(SetColorFromInputField);
                input.onValidateInput += ValidateInputField;
                if (saturationBrightnessSelector != null)
                    saturationBrightnessSelector.color.valueChanged += UpdateInputField;
                // Called once directly so the field shows the current colour before any change
                // event arrives.
                UpdateInputField();
            }

            if (TMPRO_input != null)
            {
                TMPRO_input.onEndEdit.AddListener(SetColorFromInputField);
                TMPRO_input.onValidateInput += ValidateInputField;
                if (saturationBrightnessSelector != null)
                    saturationBrightnessSelector.color.valueChanged += UpdateInputField;
                UpdateInputField();
            }
        }

        private void OnDestroy ()
        {
            if (hueSelector != null)
                hueSelector.hue.valueChanged -= SetHue;

            if (preview != null && saturationBrightnessSelector != null)
                preview.SetColorProvider(null);
        }

        public void InitHandlers ()
        {
            if (saturationBrightnessSelector != null)
                saturationBrightnessSelector.InitHandlers();
            if (hueSelector != null)
                hueSelector.InitHandlers();
        }

        /// <summary>
        /// Prefers the full colour of the saturation/brightness selector; with only a hue strip it
        /// returns that hue at full saturation and brightness; with neither it returns white.
        /// </summary>
        public Color GetColor ()
        {
            if (saturationBrightnessSelector != null)
                return saturationBrightnessSelector.color.Value;
            if (hueSelector != null)
                return hueSelector.GetColor();

            return Color.white;
        }

        public void SetColor ( Color newColor )
        {
            // The colour is converted to HSB once, and its parts are written into the selectors;
            // the saturation/brightness selector also gets the hue directly through SetHue. The
            // text fields are formatted from newColor itself.
            HSBColor c = HSBColor.FromColor(newColor);
            if (hueSelector != null)
                hueSelector.hue.Value = c.h;
            if (saturationBrightnessSelector != null)
            {
                saturationBrightnessSelector.brightness.Value = c.b;
                saturationBrightnessSelector.saturation.Value = c.s;
                saturationBrightnessSelector.SetHue(c.h);
            }
            if (input != null)
            {
                input.text = newColor.ToHexString(showAlphaInInputField, showPoundInInputField);
            }
            if (TMPRO_input != null)
            {
                TMPRO_input.text = newColor.ToHexString(showAlphaInInputField, showPoundInInputField);
            }

            // The 0 is not read by FireDragEvent; the call makes SetColor notify endDragEvent
            // listeners just as a finished drag does.
            FireDragEvent(0);
        }

        /// <summary>
        /// Runs on each hue change. With a saturation/brightness selector the hue is only
        /// forwarded, and preview and text follow through that selector's colour param; without
        /// one, the pure hue colour is written to preview and text here.
        /// </summary>
        void SetHue ()
        {
            if (saturationBrightnessSelector != null)
                saturationBrightnessSelector.SetHue(hueSelector.hue.Value);
            else
            {
                //update preview image
                if (preview != null)
                    preview.SetColor(hueSelector.GetColor());
                if (input != null)
                {
                    input.text = hueSelector.GetColor().ToHexString(showAlphaInInputField, showPoundInInputField);
                }
                if (TMPRO_input != null)
                {
                    TMPRO_input.text = hueSelector.GetColor().ToHexString(showAlphaInInputField, showPoundInInputField);
                }
            }
        }


        /// <summary>
        /// A field is only rewritten when a saturation/brightness selector exists, so a hue-only
        /// picker gets its text from SetHue instead.
        /// </summary>
        void UpdateInputField ()
        {
            if (input != null && saturationBrightnessSelector != null)
            {
                input.text = saturationBrightnessSelector.color.Value.ToHexString(showAlphaInInputField, showPoundInInputField);
            }
            if (TMPRO_input != null && saturationBrightnessSelector != null)
            {
                TMPRO_input.text = saturationBrightnessSelector.color.Value.ToHexString(showAlphaInInputField, showPoundInInputField);
            }
        }

        /// <summary>
        /// Per-character filter for the hex fields, where returning '\0' rejects the character. '#'
        /// is kept only as the first character and only when showPoundInInputField is on; digits
        /// pass unchanged; letters are uppercased and kept only for A to F, so typing 'b' inserts
        /// 'B' while 'g' is dropped.
        /// </summary>
        char ValidateInputField ( string input, int charIndex, char addedChar )
        {
            if (showPoundInInputField && charIndex == 0 && addedChar == '#')
                return addedChar;

            if (Char.IsDigit(addedChar))
                return addedChar;

            addedChar = Char.ToUpper(addedChar);

            if ("ABCDEF".Contains(addedChar.ToString()))
                return addedChar;

            return '\0';
        }

        /// <summary>
        /// On end of edit an empty field is refilled from the current colour instead of changing
        /// it. Otherwise a missing '#' is prepended, so 'FF8800' and '#FF8800' parse alike through
        /// ColorFromHexString, and SetColor then rewrites the field in the configured format.
        /// </summary>
        void SetColorFromInputField ( string text )
        {
            if (string.IsNullOrEmpty(text))
            {
                UpdateInputField();
                return;
            }

            if (text[0] != '#')
                text = "#" + text;

            SetColor(text.ColorFromHexString());
        }

        /// <summary>
        /// The float only matches the selectors' endDragEvent signature and is not read.
        /// </summary>
        void FireDragEvent ( float dummy )
        {
            if (endDragEvent != null)
                endDragEvent(GetColor());
        }
    }
    /// <summary>
    /// Base for components showing a colour held in a NotifyParam; subclasses render it in
    /// UpdateColor, which runs after every provider swap and on every valueChanged of the current
    /// provider.
    /// </summary>
    public abstract class BasePreviewColor : MonoBehaviour
    {
        public NotifyParam<Color> color;

        abstract protected void UpdateColor ();

        virtual protected void OnDestroy ()
        {
            if (color != null)
                color.valueChanged -= UpdateColor;
        }

        /// <summary>
        /// The old provider is unsubscribed before being replaced, then the colour is rendered once
        /// and only then is the new one subscribed, so the display is current even if the new param
        /// never changes. A null provider is accepted, so UpdateColor has to cope with a null
        /// color.
        /// </summary>
        public void SetColorProvider ( NotifyParam<Color> colorProvider )
        {
            if (color != null)
                color.valueChanged -= UpdateColor;

            color = colorProvider;

            UpdateColor();

            if (color != null)
                color.valueChanged += UpdateColor;
        }

        /// <summary>
        /// Without a provider a private NotifyParam holding col is created; otherwise the value is
        /// written into the existing param, which also changes it for any other holder of that same
        /// param, such as the saturation/brightness selector in ColorPicker.
        /// </summary>
        public void SetColor ( Color col )
        {
            if (color == null)
                SetColorProvider(new NotifyParam<Color>(col));
            else
                color.Value = col;
        }
    }

    [RequireComponent(typeof(MaskableGraphic))]
    public class PreviewColor : BasePreviewColor
    {
        MaskableGraphic image;
        Material mat;

        private void Awake ()
        {
            image = GetComponent<MaskableGraphic>();
            if (image == null)
            {
                Debug.LogError("an Image or RawImage component is required to use PreviewColor on " + name);
            }
            else
            {
                // A non-default material is copied and assigned, so setting its colour tints only
                // this graphic and not the shared material used elsewhere.
                if (image.material != image.defaultMaterial)
                {
                    mat = new Material(image.material);
                    image.material = mat;
                }
            }
        }

        /// <summary>
        /// Puts the graphic back on its default material and destroys the copy made in Awake.
        /// </summary>
        override protected void OnDestroy ()
        {
            base.OnDestroy();
            if (image != null)
                image.material = image.defaultMaterial;
            if (mat != null)
                Destroy(mat);
        }

        /// <summary>
        /// With a material copy the colour goes into the material; otherwise it becomes the
        /// graphic's own colour.
        /// </summary>
        override protected void UpdateColor ()
        {
            if (color != null)
            {
                if (mat != null)
                    mat.color = color.Value;
                else if (image != null)
                    image.color = color.Value;
            }
        }
    }
}
