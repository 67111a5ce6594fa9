/*
 * Animates an Image's color back and forth between normalColor and blinkColor each frame while
 * blinking is on, which it is from the start. curTime runs 0 to 1 and back as a triangle wave, one
 * leg per blinkDuration seconds, eased by SmoothStep. StartBlink and StopBlink reset state and
 * restore normalColor; they use the image fetched in Start, so Start must have run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dorlenia.UI {
    [AddComponentMenu("Dorlenia/UI/Transitions/Blinker")]
    [RequireComponent(typeof(Image))]
    public class Blinker : MonoBehaviour {
        public float blinkDuration = 0.3f;
        public Color normalColor = Color.white;
        public Color blinkColor = new Color(1, 1, 1, 0.5f);

        public bool alphaOnly = false;

        Image image;
        float curTime;
        float fadeDirection = 1;

        public bool blinking => blinkEnabled;
        bool blinkEnabled = true;

        void Start() {
            image = GetComponent<Image>();
        }

        public void StartBlink() {
            curTime = 0;
            fadeDirection = 1;
            image.color = normalColor;
            blinkEnabled = true;
        }

        public void StopBlink() {
            image.color = normalColor;
            blinkEnabled = false;
        }

        public void ToggleBlink() {
            if(blinkEnabled) {
                StopBlink();
            } else {
                StartBlink();
            }
        }

        void Update() {
            if(!blinkEnabled) {
                return;
            }

            // With blinkDuration 0.3 and a 60 fps frame (deltaTime about 0.0167), curTime moves
            // about 0.056 per frame, so one fade leg takes 0.3 s and a full blink 0.6 s.
            curTime += fadeDirection * Time.deltaTime / blinkDuration;
            if(curTime>=1) {
                curTime=1;
                fadeDirection = -1;
            } else if(curTime<=0) {
                curTime=0;
                fadeDirection = 1;
            }

            // SmoothStep(1,0,t) gives 1 at curTime 0 and 0 at curTime 1, so the image shows
            // normalColor at curTime 0 and blinkColor at curTime 1.
            float lerp = Mathf.SmoothStep(1,0, curTime);

            // alphaOnly keeps normalColor's RGB and fades only alpha between the two colors'
            // alphas.
            if(alphaOnly) {
                Color c = normalColor;
                c.a = Mathf.Lerp(blinkColor.a, normalColor.a, lerp);
                image.color = c;
            } else {
                Color c = Color.Lerp(blinkColor, normalColor, lerp);
                image.color = c;
            }
        }
    }
}
