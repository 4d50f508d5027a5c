// Stand-in for UnityEngine.Animator and its controller types: an animator whose controller is set runs it once a frame
// (one layer, no blending): the current state's StateMachineBehaviours, transitions on the parameters or at the clip's
// end, and the clip's animation events sent to the animator's GameObject. Not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        internal float defaultFloat;
    }

    internal enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7
    }

    // The controller's data, as its JSON asset holds it (Unity keeps these in the editor's AnimatorController).
    internal class AnimatorCondition
    {
        public AnimatorConditionMode mode;
        public string parameter;
        public float threshold;
    }

    internal class AnimatorStateTransition
    {
        public string destination;
        public AnimatorCondition[] conditions = new AnimatorCondition[0];
        public bool hasExitTime;
        public bool canTransitionToSelf = true;
    }

    internal class AnimatorState
    {
        public string name;
        public AnimationClip clip;
        public string speedParameter;
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
        public AnimatorStateTransition[] transitions = new AnimatorStateTransition[0];
    }

    internal class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter = string.Empty;
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public int shortNameHash;
        public float normalizedTime;
        public float length;
        public float speed;

        public bool IsName(string name)
        {
            return Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash;
        }
    }

    public sealed class AnimationClip : Object
    {
        /// <summary>
        /// A writable field here; in Unity a clip's length is read-only and comes from the clip's
        /// data.
        /// </summary>
        public float length;
        internal bool isLooping;
        internal AnimationEvent[] events = new AnimationEvent[0];

        public AnimationClip()
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];
        [SerializeField] internal AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
        [SerializeField] internal string defaultState;
        [SerializeField] internal AnimatorStateTransition[] anyStateTransitions = new AnimatorStateTransition[0];
        [SerializeField] internal AnimatorState[] states = new AnimatorState[0];

        public RuntimeAnimatorController()
        {
        }

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips ?? new AnimationClip[0]; }
            // Unity's property is read-only; this stub also lets the list be replaced.
            set { m_AnimationClips = value; }
        }
    }

    /// <summary>
    /// Nothing is overridden here: it is an empty controller with no base controller or clip
    /// overrides, unlike Unity's, which plays a base controller with some clips replaced.
    /// </summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController()
        {
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_Controller;
        [SerializeField] private float m_Speed = 1f;

        // What the controller is doing on this animator; not serialized, so a copy starts afresh.
        private Playback playback;

        private class Playback
        {
            public RuntimeAnimatorController controller;
            public AnimatorState state;
            public StateMachineBehaviour[] behaviours;
            public float time;
            public int lastFrame;
            public readonly Dictionary<AnimatorState, StateMachineBehaviour[]> instances = new Dictionary<AnimatorState, StateMachineBehaviour[]>();
        }

        public Animator()
        {
            AnimatorDriver.Ensure();
        }

        // Name -> (type, value); the order of first use gives the parameters list.
        private readonly List<string> order = new List<string>();
        private readonly Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; }
        }

        public float speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        /// <summary>
        /// Only names already set through this animator appear, and only with the type of their
        /// last Set; Unity lists every parameter of the controller, set or not.
        /// </summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var result = new AnimatorControllerParameter[order.Count];
                for (int i = 0; i < order.Count; i++)
                {
                    string n = order[i];
                    result[i] = new AnimatorControllerParameter { name = n, type = types[n] };
                }
                return result;
            }
        }

        /// <summary>
        /// Any name is taken and added here; Unity warns that a name not among the controller's
        /// parameters does not exist and changes nothing.
        /// </summary>
        private void Set(string name, AnimatorControllerParameterType type, float value)
        {
            if (!types.ContainsKey(name))
                order.Add(name);
            types[name] = type;
            values[name] = value;
        }

        private float Get(string name)
        {
            if (values.TryGetValue(name, out var value))
                return value;
            if (m_Controller != null)
            {
                foreach (AnimatorControllerParameter p in m_Controller.parameters)
                {
                    if (p.name == name)
                        return p.defaultFloat;
                }
            }
            return 0f;
        }

        public void SetBool(string name, bool value)
        {
            Set(name, AnimatorControllerParameterType.Bool, value ? 1f : 0f);
        }

        public bool GetBool(string name)
        {
            return Get(name) != 0f;
        }

        public void SetInteger(string name, int value)
        {
            Set(name, AnimatorControllerParameterType.Int, value);
        }

        public int GetInteger(string name)
        {
            return (int)Get(name);
        }

        public void SetFloat(string name, float value)
        {
            Set(name, AnimatorControllerParameterType.Float, value);
        }

        public float GetFloat(string name)
        {
            return Get(name);
        }

        // A trigger stays set until a transition that tests it is taken, or ResetTrigger.
        public void SetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, 1f);
        }

        public void ResetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, 0f);
        }

        // One frame of the controller, called by the driver: the default state first; then the clip advances (its
        // events are sent), and either a transition is taken (Any State's first) or the state's behaviours update.
        // An animator that went inactive starts again from the default state, as Unity rebuilds it on enable.
        internal void Tick(float deltaTime)
        {
            if (m_Controller == null)
                return;
            if (playback == null || playback.controller != m_Controller || playback.lastFrame < Time.frameCount - 1)
                playback = new Playback { controller = m_Controller };
            playback.lastFrame = Time.frameCount;
            if (!enabled)
                return;
            Playback run = playback;
            if (run.state == null)
            {
                Enter(FindState(m_Controller.defaultState));
                return;
            }
            float before = run.time;
            run.time += deltaTime * m_Speed * (string.IsNullOrEmpty(run.state.speedParameter) ? 1f : Get(run.state.speedParameter));
            SendEvents(run.state.clip, before, run.time);
            if (run != playback || isDestroyed || !isActiveAndEnabled)
                return;
            AnimatorStateTransition taken = Array.Find(m_Controller.anyStateTransitions, t => (t.canTransitionToSelf || t.destination != run.state.name) && Holds(t))
                ?? Array.Find(run.state.transitions, Holds);
            if (taken == null)
            {
                foreach (StateMachineBehaviour b in run.behaviours)
                    Call(() => b.OnStateUpdate(this, Info(), 0));
                return;
            }
            foreach (AnimatorCondition c in taken.conditions)
            {
                if (c.mode == AnimatorConditionMode.If && types.TryGetValue(c.parameter, out var type) && type == AnimatorControllerParameterType.Trigger)
                    values[c.parameter] = 0f;
            }
            foreach (StateMachineBehaviour b in run.behaviours)
                Call(() => b.OnStateExit(this, Info(), 0));
            Enter(FindState(taken.destination));
        }

        private AnimatorState FindState(string name)
        {
            AnimatorState state = Array.Find(m_Controller.states, s => s.name == name);
            if (state == null)
                Debug.LogError("Animator: controller '" + m_Controller.name + "' has no state '" + name + "'.");
            return state;
        }

        // Each animator has its own instances of a state's behaviours, made on first entry.
        private void Enter(AnimatorState state)
        {
            Playback run = playback;
            run.state = state;
            run.time = 0f;
            if (state == null)
                return;
            if (!run.instances.TryGetValue(state, out run.behaviours))
            {
                run.behaviours = Array.ConvertAll(state.behaviours, b => Instantiate(b));
                run.instances[state] = run.behaviours;
            }
            foreach (StateMachineBehaviour b in run.behaviours)
                Call(() => b.OnStateEnter(this, Info(), 0));
        }

        private bool Holds(AnimatorStateTransition t)
        {
            if (t.hasExitTime && (playback.state.clip == null ? 0f : playback.state.clip.length) > playback.time)
                return false;
            foreach (AnimatorCondition c in t.conditions)
            {
                float v = Get(c.parameter);
                bool holds = c.mode == AnimatorConditionMode.If ? v != 0f
                    : c.mode == AnimatorConditionMode.IfNot ? v == 0f
                    : c.mode == AnimatorConditionMode.Greater ? v > c.threshold
                    : c.mode == AnimatorConditionMode.Less ? v < c.threshold
                    : c.mode == AnimatorConditionMode.Equals ? v == c.threshold
                    : v != c.threshold;
                if (!holds)
                    return false;
            }
            return true;
        }

        // Events whose time the clip passed in (before, after], every loop for a looping clip.
        private void SendEvents(AnimationClip clip, float before, float after)
        {
            if (clip == null || clip.events == null)
                return;
            foreach (AnimationEvent e in clip.events)
            {
                int loop = clip.isLooping && clip.length > 0f ? Math.Max(0, (int)Math.Floor((before - e.time) / clip.length) + 1) : 0;
                for (float at = e.time + loop * clip.length; at <= after; at = e.time + ++loop * clip.length)
                {
                    if (at > before)
                        gameObject.SendMessage(e.functionName, e.stringParameter);
                    if (!clip.isLooping || clip.length <= 0f)
                        break;
                }
            }
        }

        private AnimatorStateInfo Info()
        {
            AnimatorState state = playback.state;
            float length = state.clip == null ? 0f : state.clip.length;
            return new AnimatorStateInfo
            {
                shortNameHash = StringToHash(state.name),
                fullPathHash = StringToHash("Base Layer." + state.name),
                normalizedTime = length > 0f ? playback.time / length : 0f,
                length = length,
                speed = m_Speed
            };
        }

        private static void Call(Action callback)
        {
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static int StringToHash(string name)
        {
            // FNV-1a, stable across runs.
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name ?? string.Empty)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }
    }
}
