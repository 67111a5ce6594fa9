/*
 * Shows a float parameter as formatted text. Register subscribes to the parameter and writes its
 * current value at once. Each later change rewrites the Text as the value times scale, in "N"
 * format, followed by the suffix. Changes are skipped while the component is inactive.
 * SetFormatting redraws immediately, and Unregister, which OnDestroy also calls, drops the
 * subscription.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    [AddComponentMenu( "Dorlenia/UI/NumericUI/LinkTextToParam" )]
    [RequireComponent( typeof( Text ) )]
    public class LinkTextToParam : MonoBehaviour
    {
        string format = "N0";

        float scale = 1;
        string suffix = "";

        NotifyParam<float> param = null;
        Text text;

        void OnDestroy()
        {
            Unregister();
        }

        public void SetFormatting( int decimalDigits = 0, string suffix = "", float scale = 1f )
        {
            // Example: 2 decimals, scale 100 and suffix "%" display a value of 0.1234 as "12.34%".
            format = "N" + decimalDigits.ToString();
            this.suffix = suffix;
            this.scale = scale;
            ForcedUpdateValueFromParam();
        }

        public void Register( NotifyParam<float> param )
        {
            // Detaching from any earlier parameter first keeps a re-registered component from
            // listening to two parameters.
            Unregister();

            if (param == null)
            {
                Debug.LogError( "not null param required" );
                return;
            }

            this.param = param;

            if (text == null)
            {
                text = GetComponent<Text>();
            }

            //listen for updates
            ForcedUpdateValueFromParam();
            param.valueChanged += UpdateValueFromParam;
        }

        public void Unregister()
        {
            if (this.param != null)
            {
                param.valueChanged -= UpdateValueFromParam;
            }
            param = null;
        }

        void ForcedUpdateValueFromParam()
        {
            if (param == null)
            {
                return;
            }

            try
            {
                if (text != null)
                {
                    // A formatting exception is logged here instead of propagating into
                    // SetFormatting or into the parameter's change notification.
                    text.text = (param.Value * scale).ToString( format ) + suffix;
                }
            }
            catch (Exception e)
            {
                Debug.LogException( e );
            }
        }

        void UpdateValueFromParam()
        {
            // Changes that arrive while the component is inactive are dropped, and nothing
            // refreshes on re-enable. The text stays stale until the next change or a
            // SetFormatting call.
            if (!isActiveAndEnabled)
            {
                return;
            }

            ForcedUpdateValueFromParam();
        }
    }
}
