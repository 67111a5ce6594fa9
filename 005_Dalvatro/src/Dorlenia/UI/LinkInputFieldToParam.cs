/*
 * Keeps a Unity InputField and a ranged float parameter in sync in both directions. Register picks
 * the number format and entry type from the parameter's step, hooks the field's edit events and
 * the parameter's change event, and writes the first text. While the user types, the text is only
 * checked and tinted. When editing ends, the value is clamped, snapped to the step and written
 * back.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu("Dorlenia/UI/NumericUI/LinkInputFieldToParam")]
    [RequireComponent(typeof(InputField))]
    public class LinkInputFieldToParam : LinkToParamInterface
    {
        private InputField input;

        public Color errorTextColor = Color.red;

        private string format = "N0";

        public override void Register(RangedNotifyParam<float> param)
        {
            base.Register(param);

            // A positive step sets the number of shown decimals from the step's digits; without a
            // step, eight places are used.
            if (param.step > 0)
            {
                format = "N" + MathUtility.CountDecimalDigits(param.step);
            }
            else
            {
                format = "N8";
            }

            if (input == null)
            {
                input = GetComponent<InputField>();
            }

            // Only a positive whole-number step limits entry to integers.
            input.contentType = param.step > 0 && MathUtility.IsInteger(param.step)
                ? InputField.ContentType.IntegerNumber
                : InputField.ContentType.DecimalNumber;
            input.onValueChanged.AddListener(UpdateValueFromInputField);
            input.onEndEdit.AddListener(EndValueFromInputField);

            param.valueChanged += UpdateValueFromParam;

            float value = param.Value;
            // This snaps only the displayed value to the step, for example 1.3 with step 0.25
            // shows 1.25.
            if (param.step > 0)
            {
                value = Mathf.Round(param.Value / param.step) * param.step;
            }

            input.text = value.ToString(format);
        }

        public override void Unregister()
        {
            // Handlers are removed only while a parameter is attached.
            if (param != null)
            {
                input.onValueChanged.RemoveListener(UpdateValueFromInputField);
                input.onEndEdit.RemoveListener(EndValueFromInputField);
                param.valueChanged -= UpdateValueFromParam;
            }

            base.Unregister();
        }

        private void UpdateValueFromParam()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            SkinManager.ApplySkin(gameObject);
            input.text = param.Value.ToString(format);
        }

        private void UpdateValueFromInputField(string text)
        {
            // check if text is number
            if (float.TryParse(text, out float value))
            {
                // The range check is inclusive, and text that is not a number also gets the error
                // color.
                if (value >= param.minValue && value <= param.maxValue)
                {
                    SkinManager.ApplySkin(gameObject);
                    return;
                }
            }

            // if it is outside the range, indicate with red error color.
            input.textComponent.color = errorTextColor;
        }

        private void EndValueFromInputField(string text)
        {
            // check if text is number
            if (float.TryParse(text, out float value))
            {
                // Clamping happens before snapping, so 10.1 with max 10 and step 0.25 gives 10.
                value = Mathf.Clamp(value, param.minValue, param.maxValue);

                if (param.step > 0)
                {
                    value = Mathf.Round(value / param.step) * param.step;
                }

                // clamp to the range, then update the parameter.
                param.Value = value;
                UpdateValueFromParam();
            }
            else
            {
                // Text that is not a number is discarded by rewriting the field from the
                // parameter.
                UpdateValueFromParam();
            }
        }
    }
}
