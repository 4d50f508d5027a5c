// Stand-in for UnityEngine.Animator and its controller types: parameters are kept, no state machine runs; not the real engine.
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
        public float length;

        public AnimationClip()
        {
        }
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public RuntimeAnimatorController()
        {
        }

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips ?? new AnimationClip[0]; }
            set { m_AnimationClips = value; }
        }
    }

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

        private void Set(string name, AnimatorControllerParameterType type, float value)
        {
            if (!types.ContainsKey(name))
                order.Add(name);
            types[name] = type;
            values[name] = value;
        }

        private float Get(string name)
        {
            return values.TryGetValue(name, out var value) ? value : 0f;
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

        // With no state machine to consume it, a trigger stays set until ResetTrigger.
        public void SetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, 1f);
        }

        public void ResetTrigger(string name)
        {
            Set(name, AnimatorControllerParameterType.Trigger, 0f);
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
