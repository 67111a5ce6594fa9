/*
 * Extends ProgressBar with a periodic busy mode. While periodic is set, Update spins the fill
 * image and swings its fill back and forth instead of running the base auto-progress. Setting an
 * auto provider or explicit progress clears periodic. SetProgress also resets the spin rotation so
 * the fill starts from its normal origin again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI
{
    public class CircularProgressBar : ProgressBar
    {
        public bool periodic = false;
        public float speed = -500f;

        float maxPeriodic = 0.5f;
        float minPeriodic = 0.1f;
        float mult = 1;

        protected override void Update()
        {
            if (periodic)
            {
                cooldown.transform.Rotate(0, 0, speed * Time.deltaTime);
                // The fill changes by 0.2 per second times mult, and mult flips sign at 0.5 and
                // 0.1. The fill can pass a bound by one frame's step before it reverses.
                cooldown.fillAmount += Time.deltaTime * 0.2f * mult;
                if (cooldown.fillAmount >= maxPeriodic)
                {
                    mult = -1;
                }
                else if (cooldown.fillAmount <= minPeriodic)
                {
                    mult = 1;
                }
            }
            else
            {
                base.Update();
            }
        }

        public override void setAutoPercentage(CoroutineInterface percentProvider)
        {
            base.setAutoPercentage(percentProvider);
            periodic = false;
        }

        public override void setAutoPercentage(ProgressBar.PercentProvider percentProvider)
        {
            base.setAutoPercentage(percentProvider);
            periodic = false;
        }

        public override void SetProgress(float p)
        {
            periodic = false;

            if (cooldown.transform.localRotation != Quaternion.identity)
            {
                cooldown.transform.localRotation = Quaternion.identity;
            }

            base.SetProgress(p);
        }
    }
}
