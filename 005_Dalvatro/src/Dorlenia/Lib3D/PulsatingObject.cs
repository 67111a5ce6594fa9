/*
 * Drives a scale animation that can first swell to a larger focus scale and back, then loops
 * between the original scale and a slightly larger pulse scale. Each step subscribes the next step
 * to the inherited scalingEndedEvent before calling ScaleTo, so the end of one scaling starts the
 * next. StartPulsation and StopPulsation call ResetEvents before starting a new scaling. Both
 * target scales are computed once in Start from originalScale and the object's bounds.
 */
using UnityEngine;
using Dorlenia.ExtendGameObjects;

namespace Dorlenia.Lib3D
{
    public class PulsatingObject : ScalingObject
    {
        public float focusMaxDelay = 0.3f;
        public float focusDeltaScale = 0.1f;
        public float pulseMaxDelay = 2.0f;
        public float pulseDeltaScale = 0.05f;
        public float loseFocusMaxDelay = 0.15f;
        private Vector3 focusScale;
        private Vector3 pulseScale;
        private bool pulsating;

        public void StartPulsation(bool withFocusPulse = true)
        {
            // Calls made while already pulsating are ignored, so the chain is never started twice.
            if (!pulsating)
            {
                pulsating = true;

                ResetEvents();

                if (withFocusPulse)
                {
                    StartFocusUp();
                }
                else
                {
                    StartPulseUp();
                }
            }
        }

        public void StopPulsation(bool immediate = false)
        {
            pulsating = false;

            ResetEvents();

            if (immediate)
            {
                // A zero duration returns to the original scale at once.
                ScaleTo(originalScale, 0);
            }
            else
            {
                ScaleTo(originalScale, loseFocusMaxDelay);
            }
        }

        protected override void Start()
        {
            base.Start();
            pulsating = false;
            // Dividing by the bounds diagonal evens out the pulse across models of different size:
            // for a diagonal of 2, unifier is 0.5, so focusDeltaScale 0.1 adds 0.05 on each axis.
            float unifier = 1.0f / this.gameObject.CalculateBounds(true).size.magnitude;

            focusScale = originalScale + unifier * focusDeltaScale * Vector3.one;
            pulseScale = originalScale + unifier * pulseDeltaScale * Vector3.one;
        }

        private void StartFocusUp()
        {
            scalingEndedEvent += StartFocusDown;
            ScaleTo(focusScale, focusMaxDelay);
        }

        private void StartFocusDown()
        {
            scalingEndedEvent += StartPulseUp;
            ScaleTo(originalScale, focusMaxDelay);
        }

        private void StartPulseUp()
        {
            scalingEndedEvent += StartPulseDown;
            ScaleTo(pulseScale, pulseMaxDelay);
        }

        private void StartPulseDown()
        {
            // Subscribing back to StartPulseUp closes the loop, which runs until StopPulsation.
            scalingEndedEvent += StartPulseUp;
            ScaleTo(originalScale, pulseMaxDelay);
        }
    }
}
