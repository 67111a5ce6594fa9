/*
 * Drives a fill Image and optional Text and TMP labels from a progress value from 0 to 1. Progress
 * comes either from explicit SetProgress calls or, on every Update, from an attached
 * CoroutineInterface or a PercentProvider that returns 0 to 100. If both sources are attached, the
 * provider's value is applied last each frame. Reinit detaches both sources and resets the bar to
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Dorlenia.UI
{
    public class ProgressBar : MonoBehaviour
    {
        public Image cooldown;

        public Text    perc;
        public TMP_Text    percTMP;

        private bool _showText;
        /// <summary>
        /// The setter toggles whichever labels exist. The backing field is not applied at startup,
        /// so labels keep their authored enabled state until this is set.
        /// </summary>
        public bool showText
        {
            get
            {
                return  _showText;
            }
            set
            {
                _showText = value;
                if( perc != null )
                {
                    perc.enabled = _showText;
                }
                if( percTMP != null )
                {
                    percTMP.enabled = _showText;
                }
            }
        }

        /// <summary>
        /// The "%" custom format multiplies by 100, so a progress of 0.42 renders as "42%".
        /// </summary>
        public const string DEFAULT_PROGRESS_FORMAT = "0%";

        private void Awake()
        {
            // Unlike SetProgress, this does not check for null, so cooldown must be assigned.
            cooldown.fillAmount = 0;
        }

        public void Reinit()
        {
            percentProvider = null;
            percentCoroutine = null;
            SetProgress( 0 );
        }

        protected string progressFormat = DEFAULT_PROGRESS_FORMAT;

        public delegate float PercentProvider();
        PercentProvider percentProvider = null;

        CoroutineInterface percentCoroutine = null;

        protected virtual void Update()
        {
            if (percentCoroutine != null)
            {
                SetProgress( percentCoroutine.progress );
            }

            if (percentProvider != null)
            {
                // Providers return percentages, so a value of 75 becomes a fill of 0.75.
                SetProgress( percentProvider.Invoke() / 100 );
            }
        }

        public virtual void setAutoPercentage( PercentProvider percentProvider )
        {
            this.percentProvider = percentProvider;
        }

        public virtual void setAutoPercentage( CoroutineInterface percentProvider )
        {
            this.percentCoroutine = percentProvider;
        }

        [System.Obsolete( "will be removed soon, please use SetProgress instead" )]
        public void setPercentage( float p )
        {
            // Uses the same 0–100 to 0–1 conversion as PercentProvider.
            SetProgress( p / 100 );
        }

        public void SetProgressFormat( string stringFormat = DEFAULT_PROGRESS_FORMAT )
        {
            progressFormat = stringFormat;
            if (cooldown != null)
            {
                // Redraws the labels in the new format from the current fill amount.
                SetProgress( cooldown.fillAmount );
            }
        }

        public virtual void SetProgress( float p )
        {
            if (cooldown != null)
            {
                cooldown.fillAmount = p;
            }
            if (perc != null)
            {
                perc.text = p.ToString( progressFormat );
            }
            if (percTMP != null)
            {
                percTMP.text = p.ToString( progressFormat );
            }
        }

        public void SetFillColor(Color c)
        {
            cooldown.color = c;
        }
    }
}
