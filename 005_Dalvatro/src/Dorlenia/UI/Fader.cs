/*
 * Fades a CanvasGroup's alpha between 0 and 1 over duration seconds. Update drives the fade while
 * the fading flag is set. Awake finds the panel and sets the starting alpha, and Start launches
 * the optional automatic fade. FadeIn, FadeOut or ForceEndFade start or finish a fade by hand.
 * fadeEnded subscribers are invoked when a fade completes or is found already done, and are then
 * unsubscribed.
 */
using UnityEngine;

/// Define a basic fader (used for fading menu)
namespace Dorlenia.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    [ExecuteInEditMode()]
    [AddComponentMenu("Dorlenia/UI/Transitions/Fader")]
    public class Fader : MonoBehaviour
    {
        public CanvasGroup panel;
        public bool autoFadeOut;

        public float duration = 0.2f;
        public bool beginVisible = true;
        public bool autoFadeIn = true;

        private bool fading = false;
        private float time = 0;
        private float begin;
        private float end;

        [HideInInspector]
        public event VoidEvent fadeEnded;

        void Awake()
        {
            if (panel == null)
                panel = GetComponent<CanvasGroup>();

            if (!beginVisible)
                panel.alpha = 0.0f;

            // Auto fade-in wins over beginVisible: the panel starts at 0 so the fade has somewhere
            // to go.
            if (autoFadeIn == true)
            {
                panel.alpha = 0.0f;
            }
            else if (autoFadeOut == true)
            {
                panel.alpha = 1.0f;
            }
        }

        void Start()
        {
            if (autoFadeIn == true)
            {
                // The flag is cleared so the automatic fade runs only on this first Start.
                autoFadeIn = false;
                FadeIn();
            }
            else if (autoFadeOut == true)
            {
                autoFadeOut = false;
                FadeOut();
            }
        }

        public void FadeIn()
        {
            // Exact comparison: an already opaque panel finishes at once and still notifies
            // listeners. Otherwise alpha jumps to 0 and rises from there, even from a partial
            // value.
            if (panel.alpha == 1.0f)
            {
                fading = false;
                CallFadeEnded();
                return;
            }
            fading = true;
            time = 0;
            begin = 0.0f;
            end = 1.0f;
            panel.alpha = begin;
        }

        public void FadeOut()
        {
            if (panel.alpha == 0.0f)
            {
                fading = false;
                CallFadeEnded();
                return;
            }
            fading = true;
            time = 0;
            begin = 1.0f;
            end = 0.0f;
            panel.alpha = begin;
        }

        /// Force the fading to end, the alpha value will have the final value
        public void ForceEndFade()
        {
            if (fading)
            {
                fading = false;
                panel.alpha = end; //update alpha
                CallFadeEnded();
            }
        }

        void CallFadeEnded()
        {
            if (fadeEnded != null)
            {
                var evt = fadeEnded;
                // Because the event is cleared before invoking, each subscription fires for one
                // fade only; a handler that wants the next fade must subscribe again.
                fadeEnded = null; //to avoid reintrant call
                evt();
            }
        }

        public void SetAlpha(float alpha)
        {
            fading = false;
            if (panel == null)
                panel = GetComponent<CanvasGroup>();
            panel.alpha = alpha;
        }

        public float GetAlpha()
        {
            if (panel == null)
                panel = GetComponent<CanvasGroup>();
            return panel.alpha;
        }

        void Update()
        {
            if (fading)
            {
                // time is normalised progress: with duration 0.2 and a 0.02 s frame it grows by
                // 0.1 per frame. SmoothStep then reaches 1 after about ten frames, and
                // ForceEndFade finishes the fade.
                time += Time.deltaTime / duration;
                var t = Mathf.SmoothStep(0, 1, time);
                if (t >= 1)
                {
                    ForceEndFade();
                    return;
                }
 
                panel.alpha = Mathf.Lerp(begin, end, t);
            }
        }
    }
}
