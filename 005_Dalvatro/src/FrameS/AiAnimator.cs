/*
 * Drives a legacy Animation component on four layers, sorted by clip-name prefix. Body clips (and
 * any clip with an unknown prefix) go on layer 0 and blend in a loop. Face clips go on layer 1 and
 * are additive and looping. Expression clips go on layer 2 and lip clips on layer 3, both additive
 * and played once. Init subscribes to the helper's audio start and stop, which switch the body
 * between Talking and Waiting postures; Update picks a new random body clip each time the current
 * one's length has run out. AiBridge calls StartLipAnimation for each played message, which steps
 * through the message's viseme timestamps while the AudioSource plays. Close stops lip sync and
 * re-enables the LegacyAnimationPlayer that Init turned off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zallevel.Unity.Chat;
using UnityEngine;
using Dorlenia;
using Dorlenia.Lib3D;

namespace FrameS
{
    public class AiAnimator : MonoBehaviour
    {
        private Animation legacyAnimation;
        private LegacyAnimationPlayer genericAnimPlayer;

        /// <summary>
        /// Filled by InitMixer from the Animation's states and used as the search pools for every
        /// default and posture clip.
        /// </summary>
        private List<AnimationState> bodyClips = new List<AnimationState>();
        private List<AnimationState> faceClips = new List<AnimationState>();
        private List<AnimationState> expressionClips = new List<AnimationState>();
        private List<AnimationState> lipClips = new List<AnimationState>();

        const string BODY_PREFIX = "body_", FACE_PREFIX = "face_", EXPRESSION_PREFIX = "espr_", LIP_PREFIX = "lip_";

        /// <summary>
        /// Each name is tried in order after the layer prefix as a StartsWith match, so "waiting"
        /// in the body layer matches "body_waiting" and also "body_waiting_2".
        /// </summary>
        private readonly string[] preferredBodyDefaultClips = { "waiting", "listening" };
        private readonly string[] preferredBodyWaitingClips = { "waiting" };
        private readonly string[] preferredBodyTalkingClips = { "talking" };
        private readonly string[] preferredFaceClips = { "waiting", "forlip" };
        private readonly string[] preferredFaceTalkingClips = { "talking" };
        private readonly string[] preferredExprClips = { "neutra", "neutral", "fiducia" };
        private readonly string[] preferredLipClips = { "sil" };

        public enum BodyPosture { Listening, Showing, Talking, Waiting }

        private BodyPosture bodyPosture = BodyPosture.Waiting;
        private AnimationState defaultBodyClip;
        private AnimationState defaultFaceClip, faceTalkingClip;
        private AnimationState defaultExprClip;
        private AnimationState lipSilence;
        private List<AnimationState> bodyWaiting, bodyTalking;
        private AnimationState curBodyClip;
        /// <summary>
        /// Seconds left before Update picks the next body clip; at zero or below the countdown is
        /// idle.
        /// </summary>
        private float residualBodyClipDuration;

        [SerializeField]
        private float lipSpeedFactor = 0.6f;
        [SerializeField]
        private float lipFadeFactor = 1f;

        private CoroutineInterface lipSyncCoroutine;
        private AbstractAiHelper helper;
        /// <summary>
        /// Lower bound on a viseme duration, so the speed division in PlayLipAnim never divides by
        /// zero.
        /// </summary>
        private const float MIN_ALLOWED_DURATION = 0.01f;

        public void Init(AbstractAiHelper helper, Animation legacyAnimation)
        {
            this.legacyAnimation = legacyAnimation;
            // Without an Animation the component disables itself before subscribing, so helper
            // stays null and a later Close or OnDestroy finds nothing to unsubscribe.
            if (this.legacyAnimation == null)
            {
                Debug.LogWarning("missing Animation on AI chatbot " + transform.parent?.name);
                enabled = false;
                return;
            }
            genericAnimPlayer = legacyAnimation.GetComponent<LegacyAnimationPlayer>();
            if(genericAnimPlayer != null)
            {
                // Turned off so it does not play clips on the same Animation while this animator
                // controls it; Close turns it back on.
                genericAnimPlayer.enabled = false;
            }
            this.helper = helper;
            helper.audioPlayer.OnPlayStart += OnPlayStart;
            helper.audioPlayer.OnPlayStop += OnPlayStop;
            var coroutine = new DelegateCoroutine(InitAnimations);
            coroutine.Run();
        }

        public void Close()
        {
            StopLipAnimation();
            UnsubscribeAudio();
            if (genericAnimPlayer != null)
            {
                genericAnimPlayer.enabled = true;
            }
        }

        void OnDestroy()
        {
            StopLipAnimation();
            UnsubscribeAudio();
        }

        private void UnsubscribeAudio()
        {
            if (helper != null && helper.audioPlayer != null)
            {
                helper.audioPlayer.OnPlayStart -= OnPlayStart;
                helper.audioPlayer.OnPlayStop -= OnPlayStop;
            }
            // Clearing helper makes a second call a no-op, since Close and OnDestroy both reach
            // here.
            helper = null;
        }

        void InitMixer()
        {
            bodyClips.Clear();
            faceClips.Clear();
            expressionClips.Clear();
            lipClips.Clear();
            // Every state starts disabled and is given the layer, blend mode and wrap mode of its
            // group before any clip is crossfaded.
            foreach (AnimationState state in legacyAnimation)
            {
                state.enabled = false;
                if (state.name.StartsWith(BODY_PREFIX))
                {
                    state.layer = 0;
                    state.blendMode = AnimationBlendMode.Blend;
                    state.wrapMode = WrapMode.Loop;
                    bodyClips.Add(state);
                }
                else if (state.name.StartsWith(FACE_PREFIX))
                {
                    state.layer = 1;
                    state.blendMode = AnimationBlendMode.Additive;
                    state.wrapMode = WrapMode.Loop;
                    faceClips.Add(state);
                }
                else if (state.name.StartsWith(EXPRESSION_PREFIX))
                {
                    state.layer = 2;
                    state.blendMode = AnimationBlendMode.Additive;
                    state.wrapMode = WrapMode.Once;
                    expressionClips.Add(state);
                }
                else if (state.name.StartsWith(LIP_PREFIX))
                {
                    state.layer = 3;
                    state.blendMode = AnimationBlendMode.Additive;
                    state.wrapMode = WrapMode.Once;
                    lipClips.Add(state);
                }
                else
                {
                    // unknown animation name fallback to base animation blending
                    state.layer = 0;
                    state.blendMode = AnimationBlendMode.Blend;
                    state.wrapMode = WrapMode.Loop;
                    bodyClips.Add(state);
                }
            }
        }

        /// <summary>
        /// Runs the layer setup and then picks the default clips. It aborts only when bodyClips is
        /// empty, which happens only when every state has a face_, espr_ or lip_ prefix.
        /// </summary>
        void InitAnimations()
        {
            foreach(AnimationState animationState in legacyAnimation)
            {
                animationState.enabled = false;
            }
            InitMixer();
            defaultBodyClip = SearchPreferredClipInLayer(bodyClips, BODY_PREFIX, preferredBodyDefaultClips);
            if(defaultBodyClip == null)
            {
                Debug.LogWarning("missing body animation on AI chatbot " + transform.parent?.name);
                Close();
                enabled = false;
                return;
            }
            bodyWaiting = SearchAllPreferredClipInLayer(bodyClips, BODY_PREFIX, preferredBodyWaitingClips);
            bodyTalking = SearchAllPreferredClipInLayer(bodyClips, BODY_PREFIX, preferredBodyTalkingClips);
            defaultFaceClip = SearchPreferredClipInLayer(faceClips, FACE_PREFIX, preferredFaceClips);
            faceTalkingClip = SearchPreferredClipInLayer(faceClips, FACE_PREFIX, preferredFaceTalkingClips);
            defaultExprClip = SearchPreferredClipInLayer(expressionClips, EXPRESSION_PREFIX, preferredExprClips);
            lipSilence = SearchPreferredClipInLayer(lipClips, LIP_PREFIX, preferredLipClips);
            // Starts the first body clip and arms the Update countdown.
            SetBodyPosture(BodyPosture.Waiting);
            if (defaultFaceClip != null)
            {
                legacyAnimation.CrossFade(defaultFaceClip.name);
            }
            if (defaultExprClip != null)
            {
                legacyAnimation.CrossFade(defaultExprClip.name);
            }
        }

        /// <summary>
        /// Tries each preferred name in turn and returns the alphabetically first clip with that
        /// prefix and name. If no name matches, it returns the first clip in list order, so the
        /// result is null only for an empty list. For example, with face_forlip, face_waiting_b and
        /// face_waiting_a, the name "waiting" wins and face_waiting_a is returned.
        /// </summary>
        private AnimationState SearchPreferredClipInLayer(IEnumerable<AnimationState> clips, string prefix, IEnumerable<string> preferredNames)
        {
            AnimationState found = null;
            if (clips.Any())
            {
                foreach (string target in preferredNames)
                {
                    found = clips.Where(x => x.name.StartsWith(prefix + target)).OrderBy(x => x.name).FirstOrDefault();
                    if (found != null)
                    {
                        break;
                    }
                }
                if (found == null)
                {
                    found = clips.FirstOrDefault();
                }
            }
            if (found == null)
            {
                Debug.Log("AI chatbot avatar " + legacyAnimation.name + " has no " + prefix + " animation");
            }
            return found;
        }
        /// <summary>
        /// Collects every match for every name instead of just one. It returns null rather than an
        /// empty list, which GetRandomClipFrom treats as "no clip".
        /// </summary>
        private List<AnimationState> SearchAllPreferredClipInLayer(IEnumerable<AnimationState> clips, string prefix, IEnumerable<string> preferredNames)
        {
            List<AnimationState> found = new List<AnimationState>();
            if (clips.Any())
            {
                foreach (string target in preferredNames)
                {
                    found.AddRange(clips.Where(x => x.name.StartsWith(prefix + target)));
                }
            }
            if (!found.Any())
            {
                return null;
            }
            return found;
        }

        private void OnPlayStart()
        {
            SetBodyPosture(BodyPosture.Talking);
            // The face talking clip is used only when the avatar has no lip clips; otherwise the
            // lip layer moves the mouth.
            if (!lipClips.Any() && faceTalkingClip != null)
            {
                legacyAnimation.CrossFade(faceTalkingClip.name);
            }
        }

        private void OnPlayStop()
        {
            SetBodyPosture(BodyPosture.Waiting);
            if (!lipClips.Any() && defaultFaceClip != null)
            {
                legacyAnimation.CrossFade(defaultFaceClip.name);
            }
        }

        public void SetBodyPosture(BodyPosture newPosture)
        {
            bodyPosture = newPosture;
            ApplyBodyClip();
        }

        /// <summary>
        /// Only Waiting and Talking have their own clip lists. Listening and Showing, or a posture
        /// whose list is null, fall back to defaultBodyClip, which InitAnimations guarantees is
        /// non-null.
        /// </summary>
        void ApplyBodyClip()
        {
            curBodyClip = null;
            switch (bodyPosture)
            {
                case BodyPosture.Waiting:
                    curBodyClip = GetRandomClipFrom(bodyWaiting);
                    break;
                case BodyPosture.Talking:
                    curBodyClip = GetRandomClipFrom(bodyTalking);
                    break;
            }
            if (curBodyClip == null)
            {
                curBodyClip = defaultBodyClip;
            }
            // For example, a 4-second clip sets the countdown to 4; after about 4 seconds of
            // frames Update calls this again, and it may pick the same clip. A zero-length clip
            // leaves the countdown idle.
            residualBodyClipDuration = curBodyClip.length;
            // The body crossfades over 1 second.
            legacyAnimation.CrossFade(curBodyClip.name, 1);
        }

        private AnimationState GetRandomClipFrom(List<AnimationState> list)
        {
            if(list == null || !list.Any())
            {
                return null;
            }
            // Range with int arguments excludes the maximum, so the index runs from 0 to Count-1.
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        private void Update()
        {
            if (residualBodyClipDuration > 0)
            {
                residualBodyClipDuration -= Time.deltaTime;
                if (residualBodyClipDuration <= 0)
                {
                    ApplyBodyClip();
                }
            }
        }

        public void StartLipAnimation(AudioSource audioSource, Message message)
        {
            // Any running lip sync is stopped first, so only one coroutine ever drives the lip
            // layer.
            if (lipSyncCoroutine != null)
            {
                lipSyncCoroutine.Stop();
            }
            if (lipClips.Any())
            {
                lipSyncCoroutine = new AnimateLipsCoroutine(this, audioSource, message);
                // When the coroutine ends it clears the field, so a later StartLipAnimation or
                // StopLipAnimation does not stop a finished coroutine.
                lipSyncCoroutine.endEvent += () =>
                {
                    lipSyncCoroutine = null;
                };
                lipSyncCoroutine.Run();
            }
        }

        public void StopLipAnimation()
        {
            if (lipSyncCoroutine != null)
            {
                lipSyncCoroutine.Stop();
                lipSyncCoroutine = null;
            }
            foreach(AnimationState state in lipClips)
            {
                state.enabled = false;
            }
        }

        private class AnimateLipsCoroutine : BaseCoroutine
        {
            readonly AudioSource audioSource;
            readonly Message message;
            readonly AiAnimator aiAnimator;
            public AnimateLipsCoroutine(AiAnimator aiAnimator, AudioSource audioSource, Message message)
            {
                this.audioSource = audioSource;
                this.message = message;
                this.aiAnimator = aiAnimator;
            }

            /// <summary>
            /// Waits for the AudioSource to start, then counts unscaled time so a changed timeScale
            /// does not shift it against the audio. When playTime reaches the current entry's Stop,
            /// it advances to the next entry and plays that entry's viseme for its Duration, at
            /// most one step per frame. For example, with entries stopping at 0.2 and 0.5, at
            /// playTime 0.21 entry 1 is played. An empty timestamp list plays nothing until the
            /// final "sil".
            /// </summary>
            public override System.Collections.IEnumerator MainCoroutine()
            {
                yield return new WaitUntil(() => audioSource.isPlaying);
                int i = 0;
                List<Message.LipSyncTimeStampData> timestamps = message.LipSync.TimeStamps;
                float playTime = 0;
                while (audioSource.isPlaying)
                {
                    playTime += Time.unscaledDeltaTime;
                    if (i < timestamps.Count - 1 && playTime >= timestamps[i].Stop)
                    {
                        float duration = (float)timestamps[++i].Duration;
                        string viseme = timestamps[i].Viseme;
                        aiAnimator.PlayLipAnim(viseme, duration);
                    }
                    yield return null;
                }
                // After the audio ends the mouth returns to silence over 1 second.
                aiAnimator.PlayLipAnim("sil", 1f);
                CompletedWithSuccess();
            }
        }

        /// <summary>
        /// The speed is set so the clip plays in the viseme's time, scaled by lipSpeedFactor. For
        /// example, a 0.5 s clip with duration 0.25 and factor 0.6 gets speed 0.6 × 0.5 / 0.25 =
        /// 1.2. The crossfade lasts the clip's length times lipFadeFactor.
        /// </summary>
        private void PlayLipAnim(string viseme, float duration = 1)
        {
            duration = Mathf.Max(duration, MIN_ALLOWED_DURATION);
            string clipName = LIP_PREFIX + viseme;
            AnimationState curLipClip = lipClips.FirstOrDefault(x => x.name == clipName);
            if (curLipClip != null)
            {
                curLipClip.speed = lipSpeedFactor * curLipClip.length / duration;
                legacyAnimation.CrossFade(curLipClip.name, curLipClip.length * lipFadeFactor);
            }
            else if (lipSilence != null)
            {
                Debug.LogWarning("missing viseme " + viseme + " on AI chatbot " + legacyAnimation.name + ", using silence instead");
                legacyAnimation.CrossFade(lipSilence.name, lipSilence.length);
            }
            else
            {
                Debug.LogWarning("missing viseme " + viseme + " on AI chatbot " + legacyAnimation.name);
                StopLipAnimation();
            }
        }
    }
}
