// Stand-in for UnityEngine.ScriptableObject (engine core): data assets; Awake/OnEnable called on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = string.Empty;
            so.Awaken();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal void Awaken()
        {
            foreach (string message in new[] { "Awake", "OnEnable" })
            {
                for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    System.Reflection.MethodInfo m = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                        | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m == null) continue;
                    EngineLoop.SafeInvoke(m, this, null);
                    break;
                }
            }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset() : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            content = text ?? string.Empty;
        }

        public string text { get { return content; } }

        public override string ToString() { return content; }
    }
}
