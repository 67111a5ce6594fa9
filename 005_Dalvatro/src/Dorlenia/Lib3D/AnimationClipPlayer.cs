/*
 * Plays the AnimationClips in allClipList through a PlayableGraph on the required Animator,
 * showing one clip at a time by giving its mixer input weight 1 and every other input weight 0.
 * Start builds the graph once, with one clip playable per list entry in the same order, so
 * privateClipList and allClipList share indices. PlayClip and GotoTime enable the Animator and
 * start the graph. StopAllClip pauses the clips and requests a delayed Animator disable, which a
 * later play cancels. Each frame, LateUpdate checks the clip in indexCurAnim and either restarts
 * it when it loops or stops everything when it has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Dorlenia.Lib3D
{
    [RequireComponent(typeof(Animator))]
    public class AnimationClipPlayer : BaseAnimationPlayer
    {
        /// <summary>
        /// Disabled once the graph is built and enabled again before anything plays, so the graph
        /// only drives the object while a clip is in use.
        /// </summary>
        private Animator animator;
        // Set by StopAllClip, cleared by PlayClip and GotoTime, so a delayed disable only applies
        // when no clip was started again in the meantime.
        private bool disableAnimatorPending = false;
        
        /// <summary>
        /// Created in Start and destroyed in OnDestroy; every play, seek and query call expects
        /// Start to have run already.
        /// </summary>
        private PlayableGraph playableGraph;
        /// <summary>
        /// Has one input per allClipList entry; the input weight, 0 or 1, decides which clip
        /// reaches the Animator.
        /// </summary>
        private AnimationMixerPlayable mixerPlayable;

        /// <summary>
        /// Filled once in Start, one entry per clip, at the same index as the matching allClipList
        /// entry; every lookup relies on the two lists sharing indices.
        /// </summary>
        private List<PrivateClipData> privateClipList = new List<PrivateClipData>();
        private class PrivateClipData
        {
            public AnimationClipPlayable playable;

        }

        /// <summary>
        /// Builds the whole graph before any clip can play. Clips are created paused with weight 0,
        /// so nothing moves until PlayClip or GotoTime selects one.
        /// </summary>
        private void Start()
        {
            animator = GetComponent<Animator>();
            
            // Create the PlayableGraph.
            playableGraph = PlayableGraph.Create();
            // Set the time update mode, using unscale time.
            playableGraph.SetTimeUpdateMode(DirectorUpdateMode.UnscaledGameTime);
            // Create a Playable output and bind all that to the Animator component.
            var playableOutput = AnimationPlayableOutput.Create(playableGraph, "Animation", animator);

            // Create a mixer for all the animtions to play graph.
            mixerPlayable = AnimationMixerPlayable.Create(playableGraph, allClipList.Count, false);
            // connect the mixer to the output from player.
            playableOutput.SetSourcePlayable(mixerPlayable);

            // Create all clip playable and connect them to the mixer
            for (int i = 0; i < allClipList.Count; i++)
            {
                PrivateClipData privateClip = new PrivateClipData();
                privateClipList.Add(privateClip);
                
                AnimClipData clip = allClipList[i];
                privateClip.playable = AnimationClipPlayable.Create(playableGraph, clip.clip);
                privateClip.playable.Pause();
                // Connect the Playable to an input of the mixer, and set its initial weight
                playableGraph.Connect(privateClip.playable, 0, mixerPlayable, i);
                mixerPlayable.SetInputWeight(i, 0);
            }

            // The Animator stays off until a clip is played, which can happen just below when
            // autoPlayOnStart is set.
            animator.enabled = false;

            // An autoPlayIndex of -1 means no auto play; an index past the list is logged by
            // PlayClip(int).
            if (autoPlayOnStart && autoPlayIndex != (-1))
            {  
                PlayClip(autoPlayIndex);
            }
        }

        /// <summary>
        /// Releases the graph together with every playable created in Start.
        /// </summary>
        private void OnDestroy()
        {
            playableGraph.Destroy();
        }
        
        /// <summary>
        /// Without reset, each clip is paused where it stands and indexCurAnim is kept, which is
        /// what Unpause needs to resume from GetClipTime.
        /// </summary>
        public override void StopAllClip(bool reset = true)
        {
            //enable the animator in any situation
            if(!animator.enabled)
            {
                animator.enabled = true;
            }
            
            for (int i = 0; i < allClipList.Count; i++)
            {
                var privateClip = privateClipList[i];
                privateClip.playable.Pause();
                
                //Je remets a 0 à la fois le temps curr et le temps sur la courbe d'anim
                //Je veux que les objets animés reprennent leur valeur initale, soient remis à 0
                if (reset)
                {
                    privateClip.playable.SetTime(0);
                    privateClip.playable.SetTime(0);
                }
            }
            
            //je remet a -1 le current anim pour permettre le Unpause
            if (reset)
            {
                indexCurAnim = (-1);
            }
            
            //il faut laisser le temps à l'animation
            //pendant lequel l'animation est encore en pause, de revenir à zero
            disableAnimatorPending = true;
            // DisableAnimator is handed over with 0.2f. If PlayClip or GotoTime clears the pending
            // flag before it runs, the Animator stays enabled.
            new DelegateCoroutine(DisableAnimator, 0.2f).Run(false);
        }
        
        /// <summary>
        /// Turns the Animator off only if the last StopAllClip request is still pending. The null
        /// check covers the component being gone by then.
        /// </summary>
        void DisableAnimator()
        {
            if(animator != null && disableAnimatorPending)
            {
                disableAnimatorPending = false;
                animator.enabled = false;
            }
        }
       
        /// <summary>
        /// Shows one frame of the named clip. The clip is put in the Playing state at speed 0, so
        /// the pose is held and LateUpdate never treats it as finished. With useNormalizedTime,
        /// time is a fraction of the clip length: 0.25 on a 4 s clip becomes 1 s.
        /// </summary>
        protected override void GotoTime(string clipName, float time, bool useNormalizedTime)
        {
            disableAnimatorPending = false;
            if (animator != null)
            {
                animator.enabled = true;
            }

            // The graph is created without being played, so the first play or seek has to start it
            // before the mixer reaches the Animator.
            if (!playableGraph.IsPlaying())
            {
                playableGraph.Play();
            }
            
            bool found = false;
            for (int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                var privateClip = privateClipList[i];

                if(clip.name == clipName)
                {
                    found = true;

                    indexCurAnim = i;

                    if (useNormalizedTime)
                    {
                        time = time * (privateClip.playable.GetAnimationClip().length); 
                    }

                    // Calling SetTime twice leaves both the current and the previous time of the
                    // playable at the new value.
                    privateClip.playable.SetTime(time);
                    privateClip.playable.SetTime(time);
                    privateClip.playable.Play();
                    privateClip.playable.SetSpeed(0);
                    mixerPlayable.SetInputWeight(i, 1);
                }
                else
                {
                    // Non-matching clips are paused and set to weight 0 in the same pass, so they
                    // add nothing to the pose.
                    privateClip.playable.Pause();
                    mixerPlayable.SetInputWeight(i, 0);
                }
            }
            // An unknown name leaves every clip paused at weight 0 and indexCurAnim unchanged.
            if(found == false)
            {
                Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            }
        }

        /// <summary>
        /// Same selection as GotoTime, but at speed 1 and starting time seconds into the clip, so
        /// the clip advances with the graph.
        /// </summary>
        public override void PlayClip(string clipName, float time = 0)
        {
            disableAnimatorPending = false;
            if (animator != null)
            {
                animator.enabled = true;
            }
                
            if(!playableGraph.IsPlaying())
            {
                playableGraph.Play();
            }
            
            bool found = false;
            for(int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                var privateClip = privateClipList[i];

                if(clip.name == clipName)
                {
                    found = true;
                    indexCurAnim = i;
                    
                    privateClip.playable.SetTime(time);
                    privateClip.playable.SetTime(time);
                    privateClip.playable.Play();
                    privateClip.playable.SetSpeed(1);
                    
                    mixerPlayable.SetInputWeight(i, 1);
                }
                else 
                {
                    privateClip.playable.Pause();
                    mixerPlayable.SetInputWeight(i, 0);
                }
            }
            if(found == false)
            {
                Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            }
        }
        
        /// <summary>
        /// A negative index, such as the -1 that means no clip, is ignored without a log; an index
        /// past the list is logged.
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
        /// A stopped graph answers false for every clip before the name is even looked up.
        /// </summary>
        public override bool IsClipPlaying(string clipName)
        {
            if (!playableGraph.IsPlaying())
            {
                return false;
            }

            for (int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                if (clip.name == clipName)
                {
                    return IsClipPlaying(i);
                }
            }
            
            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return false;
        }

        /// <summary>
        /// A clip that runs past its end stays in the Playing state, so the time check is what
        /// makes it read as not playing.
        /// </summary>
        public override bool IsClipPlaying(int index)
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

            var privateClip = privateClipList[index];
            var clip = privateClip.playable.GetAnimationClip();
            
            return privateClip.playable.GetPlayState() == PlayState.Playing 
                   && privateClip.playable.GetTime() < clip.length;
        }

        public override bool IsClipPaused(string clipName)
        {
            for (int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                if(clip.name == clipName)
                {
                    return IsClipPaused(i);
                }
            }
            
            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return false;
        }
        
        /// <summary>
        /// A clip paused at or past its length reads as neither paused nor playing, which
        /// LateUpdate treats as finished.
        /// </summary>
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
            
            
            var privateClip = privateClipList[index];
            var clip = privateClip.playable.GetAnimationClip();
            
            return privateClip.playable.GetPlayState() == PlayState.Paused
                   && privateClip.playable.GetTime() < clip.length;
        }

        public override float GetClipDuration(string clipName)
        {
            for (int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                
                if (clip.name == clipName)
                {
                    return GetClipDuration(i);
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

            var privateClip = privateClipList[index];
            
            return privateClip.playable.GetAnimationClip().length;
        }

        public override float GetClipTime(string clipName)
        {
            for (int i = 0; i < allClipList.Count; i++)
            {
                var clip = allClipList[i];
                if(clip.name == clipName)
                {
                    return GetClipTime(i);
                }
            }
            
            Debug.LogError("Clip with name " + clipName + " not found on object " + this.name);
            return 0;
        }

        /// <summary>
        /// Raw playable time in seconds. For a clip that ran past its end, it can exceed
        /// GetClipDuration until LateUpdate handles it.
        /// </summary>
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

            var privateClip = privateClipList[index];
            return (float)privateClip.playable.GetTime();
        }

        /// <summary>
        /// Handles the end of a clip. The current clip counts as finished when it is neither
        /// playing nor paused, which also covers a paused clip whose time has reached its length;
        /// a clip held at speed 0 by GotoTime is not finished, even at its end.
        /// </summary>
        private void LateUpdate()
        {
            // Example: a 2 s clip at speed 1 whose time reaches 2.02 is still in the Playing state
            // but no longer counts as playing, so this branch runs on that frame.
            if(indexCurAnim != -1 
               && IsClipPlaying(indexCurAnim) == false
               && IsClipPaused(indexCurAnim) == false
               && privateClipList[indexCurAnim].playable.GetSpeed() != 0)
            {
                // A looping clip restarts from 0 through PlayClip, which also keeps the Animator
                // enabled.
                if(allClipList[indexCurAnim].loop)
                {
                    PlayClip(indexCurAnim, 0);
                }
                else
                {
                    StopAllClip(autoResetOnEnd);
                    // Cleared even when autoResetOnEnd is false, so Unpause cannot resume a clip
                    // that ended on its own.
                    indexCurAnim = (-1);
                }
            }
        }
    }
}
