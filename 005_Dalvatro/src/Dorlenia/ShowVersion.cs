/*
 * Shows or hides the version text from VersionSettings on a UI Text, together with an optional
 * secondary object. Debug builds start visible, otherwise beginVisible decides, and Clicked
 * toggles visibility once it has been called clickNeededToShow times in a quick burst.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia
{
    [RequireComponent(typeof(Text))]
    public class ShowVersion : MonoBehaviour
    {
        [Tooltip("if true the version is visible at app start, otherwise it is hidden\nNote: debug build this flag is ignored, the version is always visible")]
        public bool beginVisible = false;

        [Tooltip("when version text is visible show also this gameObject, and viceversa")]
        public GameObject secondaryTarget;

        Text text;
        public int clickNeededToShow = 3;
        /// <summary>
        /// Start always sets this through Show or Hide, so its initial value is overwritten.
        /// </summary>
        bool visible = true;

        float firstClickTime = 0;
        int clickCounter = 0;

		private void Start()
		{
            text = GetComponent<Text>();

            if (Debug.isDebugBuild)
                beginVisible = true;

            if (beginVisible)
            {
                ShowVersionInfo();
            }
            else
            {
                HideVersionInfo();
            }


        }

		public void Clicked()
        {
            float curTime = Time.time;

            // The burst window is 0.5 s from the first click, not the last: with 3 needed, calls
            // at 10.0, 10.2 and 10.4 s toggle, while a call at 10.6 s restarts the count at 1.
            if (clickCounter == 0 && firstClickTime == 0)
            {
                firstClickTime = curTime;
                clickCounter = 1;                
            }
            else if ((curTime - firstClickTime) > 0.5f )
            {
                firstClickTime = curTime;
                clickCounter = 1;
            }
            else
            {
                clickCounter++;
            }

            // Only the exact count toggles; further calls in the same window push the counter past
            // it and do nothing.
            if (clickCounter == clickNeededToShow)
            {
                if (!visible)
                {
                    ShowVersionInfo();
                }
                else
                {
                    HideVersionInfo();
                }
            }
        }

        
        public void ShowVersionInfo()
        {
            visible = true;

            // text is null only before Start has run.
            if (text!=null)
            text.text = VersionSettings.instance.GetVersionDescription();


            if (secondaryTarget!=null)
                secondaryTarget.gameObject.SetActive(true);

        }

        public void HideVersionInfo()
        {
            visible = false;
            if(text!=null)
                text.text = "";


            if (secondaryTarget != null)
                secondaryTarget.gameObject.SetActive(false);

        }



    }
}
