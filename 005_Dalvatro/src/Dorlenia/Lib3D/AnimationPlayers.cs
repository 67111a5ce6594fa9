/*
 * Declares the shared base for the two animation players in this namespace. It holds a serialized
 * list of named clips with loop flags, the auto-play options and the current clip index, plus the
 * abstract play, seek and query methods each player implements. Name lookups, normalized seeks and
 * pause and resume are written once here on top of those abstract methods.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Dorlenia.Lib3D
{   
    //------------------------------------------------------------------------------
    // CLASS AnimClipData
    //------------------------------------------------------------------------------
    [System.Serializable]
    public class AnimClipData
    {
        /// <summary>
        /// Key for every name lookup; FindClipIndexByName returns the first entry with this name.
        /// </summary>
        public string name;
        public AnimationClip clip;

        /// <summary>
        /// Read when the current clip ends: true restarts it from 0, false stops all clips.
        /// </summary>
        public bool loop;
    }

    //------------------------------------------------------------------------------
    // CLASS BaseAnimationPlayer ABSTRACT MAIN CLASS
    //------------------------------------------------------------------------------
    public abstract class BaseAnimationPlayer : MonoBehaviour
    {
        [Tooltip("Index of the clip to be AutoPlayed on start, doesn't play any if -1")]
        public int autoPlayIndex = -1;
        public bool autoPlayOnStart;
        public bool autoResetOnEnd;

        public List<AnimClipData> allClipList = new List<AnimClipData>();

        
        /// <summary>
        /// -1 when no clip is current. The players' play and seek calls set it, and LateUpdate and
        /// Unpause read it.
        /// </summary>
        protected int indexCurAnim = -1;
        public int GetCurrentAnimClipIndex()
        {
            return indexCurAnim;
        }
        
        
        /// <summary>
        /// Turns off auto play and looping for every clip; autoPlayOnStart and autoResetOnEnd keep
        /// their values.
        /// </summary>
        public void ResetClipOptions()
        {
            autoPlayIndex = -1;
            foreach(AnimClipData clip in allClipList)
            {
                clip.loop = false;
            }
        }

        //---------------------------------------------------------------------
        // Public Methods To Extends for the 2 implementations : legacy and playable
        //---------------------------------------------------------------------
        public abstract void StopAllClip(bool reset = true);

        [Obsolete("use StopAllClip instead")]
        public void StopAnimator()
        {
            StopAllClip();
        }

        //arretre le temps, laisse le curseur a la derniere position atteinte du temps de l'anim
        abstract protected void GotoTime(string clipName, float time, bool useNormalizedTime);
        
        public abstract void PlayClip(string clipName, float time = 0);
        public abstract void PlayClip(int index, float time = 0);
        
        public abstract bool IsClipPlaying(string clipName);
        public abstract bool IsClipPlaying(int index);
        public abstract bool IsClipPaused(string clipName);
        public abstract bool IsClipPaused(int index);
        
        public abstract float GetClipDuration(string clipName);
        public abstract float GetClipDuration(int index);
        public abstract float GetClipTime(string clipName);
        public abstract float GetClipTime(int index);
        
        //---------------------------------------------------------------------
        // Public Methods With general Implementation
        //---------------------------------------------------------------------

        public int FindClipIndexByName(string clipName)
        {
            // Gives -1 when no entry has that name.
            return allClipList.FindIndex(x => x.name == clipName);
        }
       
        public void GotoTime(string clipName, float time)
        {
            GotoTime(clipName, time, false);
        }

        /// <summary>
        /// normalizedTime is a fraction of the clip length, so 0.5 means the middle of the clip.
        /// </summary>
        public void GotoNormalizedTime(string clipName, float normalizedTime)
        {
            GotoTime(clipName, normalizedTime, true);
        }

        /// <summary>
        /// Stopping without reset keeps indexCurAnim and each clip's time, which is all Unpause
        /// needs.
        /// </summary>
        public void Pause()
        {
            //ce n'est pas une pause, un stop...
            StopAllClip(false);
        }
        
        public void Unpause()
        {
            // Resumes the clip kept by Pause from the time it reached; after a reset stop the
            // index is -1 and nothing happens.
            if (indexCurAnim != -1)
            {
                PlayClip(indexCurAnim, GetClipTime(indexCurAnim));
            }
            //ce n'est pas une unpause, un play...
        }
    }
}
