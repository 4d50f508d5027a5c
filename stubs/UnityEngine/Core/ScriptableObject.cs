// Stand-in for UnityEngine.ScriptableObject (engine core): data assets; Awake/OnEnable called on creation.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            // An abstract type makes Activator throw here, while Unity logs an error and returns
            // null.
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
}
