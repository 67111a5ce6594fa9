/*
 * Implements the clip player on the legacy Animation component, using its named AnimationState
 * entries as the clips. Start makes the component and allClipList agree, either by adding the
 * listed clips to an empty component or by filling an empty list from the component, and sets
 * every state to ClampForever. Play and seek calls first stop everything, then set the chosen
 * state's time and play it; a seek also samples one frame and stops again. Clamped states keep
 * counting time past their length, so LateUpdate detects the end by comparing time with length,
 * then loops or stops the current clip.
 */
using UnityEngine;

namespace Dorlenia.Lib3D
{
    [RequireComponent(typeof(Animation))]
    public class LegacyAnimationPlayer : BaseAnimationPlayer
    {
        /// <summary>
        /// Clips are addressed in this component by the names from allClipList.
        /// </summary>
        private Animation animator;
        private void Start()
        {
            animator = GetComponent<Animation>();
            
            // When both the component and the list already hold clips, neither is changed, so
            // their names have to match for lookups to succeed.
            if (animator.GetClipCount() == 0)
            {
                foreach (AnimClipData clip in allClipList)
                {
                    animator.AddClip(clip.clip, clip.name);
                }
            }
            else if (allClipList.Count == 0)
            {
                foreach (AnimationState state in animator)
                {
                    AnimClipData clipData = new AnimClipData();
                    clipData.clip = state.clip;
                    clipData.name = state.name;
                    // Entries built here keep loop false.
                    allClipList.Add(clipData);
                }
            }
            
            foreach (AnimationState state in animator)
            {
                // ClampForever holds the last frame and keeps the state playing while its time
                // grows past the length; the end check in LateUpdate depends on this.
                state.wrapMode = WrapMode.ClampForever;
            }
            
            if (autoPlayOnStart && autoPlayIndex != (-1))
            {  
                PlayClip(autoPlayIndex);
            }
        }

        private void OnDestroy()
        {
            // Rewinds and samples the clips back to their first frame before the object goes away.
            StopAllClip();
        }

        /// <summary>
        /// Leaves the object posed at one time of the clip: Play followed by Sample evaluates that
        /// frame at once, and Stop then halts playback so the pose is held. With useNormalizedTime
        /// the value is a fraction of the length, so 0.5 on a 3 s clip poses at 1.5 s.
        /// </summary>
        protected override void GotoTime(string clipName, float time, bool useNormalizedTime)
        {
            if (animator != null)
            {
                animator.enabled = true;
            }
            
            bool found = false;
            
            // Stops all playing clips first, so only the chosen state is active when the frame is
            // sampled.
            animator.Stop();
            
            // Becomes -1 when the name is not in the list.
            indexCurAnim = allClipList.FindIndex(x => x.name == clipName);
            if(indexCurAnim != -1)
            {
                AnimationState state = animator[clipName];

                if (state != null)
                {
                    if (useNormalizedTime)
                    {
                        state.normalizedTime = time;
                    }
                    else
                    {
                        state.time = time;
                    }
                    
                    state.enabled = true;
                    animator.Play(clipName);
                    animator.Sample();
                    animator.Stop();
                    found = true;
                }
            }
            
            if(found == false)
            {
                Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            }
        }

        /// <summary>
        /// Stops all clips, then starts the named state at time seconds, so only one clip runs at a
        /// time.
        /// </summary>
        public override void PlayClip(string clipName, float time = 0)
        {
            if (animator != null)
            {
                animator.enabled = true;
            }
                
            bool found = false;

            animator.Stop();
            
            indexCurAnim = allClipList.FindIndex(x => x.name == clipName);
            if(indexCurAnim != -1)
            {
                AnimationState state = animator[clipName];
                
                if (state != null)
                {
                    state.time = time;
                    state.enabled = true;
                    animator.Play(clipName);
                    found = true;
                }
            }
            
            if(found == false)
            {
                Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            }
        }
        
        /// <summary>
        /// A negative index, such as -1 for no clip, is ignored without a log; an index past the
        /// list is logged.
        /// </summary>
        public override void PlayClip(int index, float time = 0)
        {
            if (index < 0)
            {
                return;
            }
            
            if (index >= allClipList.Count)
            {
                Debug.LogError("Clip with index " + index + " not found on object " + this.name);
                return;
            }
            PlayClip(allClipList[index].name, time);
        }

        /// <summary>
        /// With reset, every state is rewound, played and sampled once so the object returns to its
        /// first-frame pose; the component is then stopped and the current clip forgotten. Without
        /// reset, disabling each state freezes it at its current time and keeps indexCurAnim, which
        /// IsClipPaused and Unpause rely on.
        /// </summary>
        public override void StopAllClip(bool reset = true)
        {
            if (reset)
            {
                animator.Rewind();
                animator.Play();
                animator.Sample();
                animator.Stop();
                indexCurAnim = -1;
            }
            else
            {
                foreach (AnimationState state in animator)
                {
                    state.enabled = false;
                }
            }
        }

        /// <summary>
        /// Only tells whether the named clip is the current one while the component plays anything.
        /// The clip's time is not checked, so a clamped clip past its end still counts.
        /// </summary>
        public override bool IsClipPlaying(string clipName)
        {
            if (!animator.isPlaying)
            {
                return false;
            }

            int index = FindClipIndexByName(clipName);
            return index == indexCurAnim;
        }

        public override bool IsClipPlaying(int index)
        {
            if (!animator.isPlaying)
            {
                return false;
            }
            return index == indexCurAnim;
        }

        /// <summary>
        /// Paused means the current clip's state is disabled with a time above 0, which is what
        /// StopAllClip(false) leaves; a clip stopped at time 0 counts as not paused.
        /// </summary>
        public override bool IsClipPaused(string clipName)
        {
            int index = allClipList.FindIndex(x => x.name == clipName);
            if(index != -1)
            {
                if (index != indexCurAnim)
                {
                    return false;
                }

                AnimationState state = animator[clipName];
                return state != null && state.enabled == false && state.time > 0;
            }
            
            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return false;
        }
        
        public override bool IsClipPaused(int index)
        {
            if (index < 0)
            {
                return false;
            }
            if(index >= allClipList.Count)
            {
                Debug.LogError("Clip with index " + index + " not found on object " + this.name);
                return false;
            }
            return IsClipPaused(allClipList[index].name);
        }

        /// <summary>
        /// Duration is the AnimationState length in seconds. An unknown name, or a listed name
        /// missing from the component, logs an error and returns 0.
        /// </summary>
        public override float GetClipDuration(string clipName)
        {
            {
                int index = allClipList.FindIndex(x => x.name == clipName);
                if (index != -1 && animator[clipName] != null)
                {
                    AnimationState state = animator[clipName];
                    return state.length;
                }
            }

            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return 0;
        }

        public override float GetClipDuration(int index)
        {
            if (index < 0)
            {
                return 0;
            }
            if(index >= allClipList.Count)
            {
                Debug.LogError("Clip with index " + index + " not found on object " + this.name);
                return 0;
            }
            return GetClipDuration(allClipList[index].name);
        }

        /// <summary>
        /// Returns the state's time, which under ClampForever can exceed the duration.
        /// </summary>
        public override float GetClipTime(string clipName)
        {
            {
                int index = allClipList.FindIndex(x => x.name == clipName);
                if (index != -1 && animator[clipName] != null)
                {
                    AnimationState state = animator[clipName];
                    return state.time;
                }
            }

            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return 0;
        }

        public override float GetClipTime(int index)
        {
            if (index < 0)
            {
                return 0;
            }
            if(index >= allClipList.Count)
            {
                Debug.LogError("Clip with index " + index + " not found on object " + this.name);
                return 0;
            }
            return GetClipTime(allClipList[index].name);
        }

        /// <summary>
        /// Example: a 1.5 s clip whose time reaches 1.52 while the component is playing restarts at
        /// 0 when it loops; otherwise everything stops. Only a time strictly past the length
        /// counts.
        /// </summary>
        private void LateUpdate()
        {
            if(indexCurAnim != -1 
                && animator.isPlaying
                && GetClipTime(indexCurAnim) > GetClipDuration(indexCurAnim))
            {
                if(allClipList[indexCurAnim].loop)
                {
                    PlayClip(indexCurAnim, 0);
                }
                else
                {
                    // indexCurAnim is cleared here only when autoResetOnEnd makes StopAllClip
                    // reset; otherwise the ended clip stays current.
                    StopAllClip(autoResetOnEnd);
                }
            }
        }
    }
}
