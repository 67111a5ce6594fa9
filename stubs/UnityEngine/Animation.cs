// Stand-in for the Unity engine's animation: legacy Animation/AnimationState, Animator and the playable graph.
// Clips move nothing; they keep their state, and their time runs on the engine clock so playback ends.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, ClampForever = 8 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public sealed class AnimationClip : Object
    {
        /// <summary>A stand-in clip has no curves, so whoever makes it sets its length.</summary>
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        float timeValue, stamp;
        bool enabledValue;

        internal AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public float length => clip.length;
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public int layer { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }

        public bool enabled { get { Advance(); return enabledValue; } set { Advance(); enabledValue = value; } }
        public float time { get { Advance(); return timeValue; } set { Advance(); timeValue = value; } }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }

        // Time runs while enabled; a clip that plays once stops and rewinds at its end, the others keep counting.
        void Advance()
        {
            if (enabledValue) timeValue += (Time.time - stamp) * speed;
            stamp = Time.time;
            if (enabledValue && (wrapMode == WrapMode.Once || wrapMode == WrapMode.Default) && timeValue >= length) { enabledValue = false; timeValue = 0f; }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();

        AnimationClip clip;

        public bool isPlaying => states.Any(s => s.enabled);
        public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);

        public IEnumerator GetEnumerator() => states.ToList().GetEnumerator();
        public int GetClipCount() => states.Count;

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(clip, newName));
            if (this.clip == null) this.clip = clip;
        }

        public bool Play() => clip != null && Play(states.FirstOrDefault(s => s.clip == clip)?.name);

        /// <summary>Plays the state from its current time, stopping the others of its layer.</summary>
        public bool Play(string animation)
        {
            AnimationState state = animation == null ? null : this[animation];
            if (state == null) return false;
            foreach (AnimationState other in states) if (other != state && other.layer == state.layer) Stop(other);
            state.weight = 1f;
            state.enabled = true;
            return true;
        }

        public void CrossFade(string animation) => Play(animation);
        /// <summary>
        /// Switches at once here; Unity fades the weights over fadeLength, or 0.3 seconds when none
        /// is given.
        /// </summary>
        public void CrossFade(string animation, float fadeLength) => Play(animation);

        public void Stop() { foreach (AnimationState s in states) Stop(s); }

        static void Stop(AnimationState s) { s.enabled = false; s.time = 0f; s.weight = 0f; }

        public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }

        /// <summary>Applies the current pose; nothing is posed here.</summary>
        public void Sample() { }
    }

    public class Animator : Behaviour { }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }

    public struct PlayableGraph
    {
        internal sealed class State
        {
            public bool playing, destroyed;
            public DirectorUpdateMode mode = DirectorUpdateMode.GameTime;
            public readonly List<Node> nodes = new List<Node>();
            /// <summary>
            /// DSPClock and Manual run on game time here; in Unity, DSPClock follows the audio
            /// clock and Manual advances only on Evaluate.
            /// </summary>
            public double Now => mode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledTime : Time.time;
            public State Fold() { foreach (Node n in nodes) n.Fold(); return this; }
        }

        internal State state;

        public static PlayableGraph Create() => new PlayableGraph { state = new State() };

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            state.Fold().mode = value;
            foreach (Node n in state.nodes) n.stamp = state.Now;
        }

        public bool IsPlaying() => state != null && state.playing && !state.destroyed;
        public void Play() => state.Fold().playing = true;
        public void Stop() => state.Fold().playing = false;
        public void Destroy() => state.Fold().destroyed = true;

        /// <summary>
        /// Links nothing and always reports success, so ports and mixer weights have no effect
        /// here.
        /// </summary>
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct where V : struct => true;

        internal Node Add(AnimationClip clip, int inputs)
        {
            var n = new Node { graph = state, clip = clip, weights = new float[inputs] };
            n.Fold();
            state.nodes.Add(n);
            return n;
        }
    }

    /// <summary>One playable of a graph: its time runs while it and its graph play.</summary>
    internal sealed class Node
    {
        public PlayableGraph.State graph;
        public AnimationClip clip;
        public float[] weights;
        public double time, stamp, speed = 1;
        public PlayState playState = PlayState.Playing;

        public void Fold()
        {
            double now = graph.Now;
            if (playState == PlayState.Playing && graph.playing && !graph.destroyed) time += (now - stamp) * speed;
            stamp = now;
        }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;

    public struct AnimationClipPlayable
    {
        Node node;

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new AnimationClipPlayable { node = graph.Add(clip, 0) };

        public AnimationClip GetAnimationClip() => node.clip;
        public PlayState GetPlayState() => node.playState;
        public double GetTime() { node.Fold(); return node.time; }
        public void SetTime(double value) { node.Fold(); node.time = value; }
        public void SetSpeed(double value) { node.Fold(); node.speed = value; }
        public double GetSpeed() => node.speed;
        public void Play() { node.Fold(); node.playState = PlayState.Playing; }
        public void Pause() { node.Fold(); node.playState = PlayState.Paused; }
    }

    public struct AnimationMixerPlayable
    {
        Node node;

        public static AnimationMixerPlayable Create(PlayableGraph graph, int inputCount, bool normalizeWeights) => new AnimationMixerPlayable { node = graph.Add(null, inputCount) };

        public void SetInputWeight(int inputIndex, float weight) => node.weights[inputIndex] = weight;
    }

    public struct AnimationPlayableOutput
    {
        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target) => new AnimationPlayableOutput();

        /// <summary>
        /// Ignores the source here; in Unity, the source drives the target Animator.
        /// </summary>
        public void SetSourcePlayable<U>(U value) where U : struct { }
    }
}
