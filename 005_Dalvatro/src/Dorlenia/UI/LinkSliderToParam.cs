/*
 * Binds a Slider and a ranged float parameter in both directions. Register copies the parameter's
 * range into the slider, subscribes to both change events and seeds the slider value. Slider moves
 * are snapped to the parameter's step and written back to the parameter, and parameter changes are
 * pushed to the slider. Unregister removes both subscriptions before the base clears the
 * reference.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu( "Dorlenia/UI/NumericUI/LinkSliderToParam" )]
    [RequireComponent( typeof( Slider ) )]
    public class LinkSliderToParam : LinkToParamInterface
    {
        Slider slider = null;

        public override void Register( RangedNotifyParam<float> param )
        {
            base.Register( param );

            // The slider is fetched lazily on the first Register. Both update handlers are only
            // subscribed after this point.
            if (slider == null)
            {
                slider = GetComponent<Slider>();
            }

            //set parameters
            slider.wholeNumbers = false;
            slider.minValue = param.minValue;
            slider.maxValue = param.maxValue;

            //listen for updates
            slider.onValueChanged.AddListener( UpdateValueFromSlider );
            param.valueChanged += UpdateValueFromParam;

            if (param.step <= 0)
            {
                slider.value = param.Value;
            }
            else
            {
                // Example: a value of 7.3 with step 0.5 gives Round(14.6) = 15, so the slider
                // shows 7.5.
                slider.value = Mathf.Round( param.Value / param.step ) * param.step;
            }
        }

        public override void Unregister()
        {
            if (this.param != null)
            {
                slider.onValueChanged.RemoveListener( UpdateValueFromSlider );
                param.valueChanged -= UpdateValueFromParam;
            }
            base.Unregister();
        }

        void UpdateValueFromParam()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            slider.value = (param.Value);
        }

        void UpdateValueFromSlider( float val )
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (param.step > 0)
            {
                val = Mathf.Round( val / param.step ) * param.step;
                // Rounding can land outside the range, so one step brings it back in. Example: min
                // 0.2, step 0.5 and a val of 0.2 rounds to 0, and adding one step makes it 0.5.
                if (val < param.minValue)
                {
                    val += param.step;
                }
                else if (val > param.maxValue)
                {
                    val -= param.step;
                }
            }

            param.Value = val;
            // The snapped value is written back so the handle shows the step position rather than
            // the point where it was dragged.
            slider.value = val;
        }
    }
}
