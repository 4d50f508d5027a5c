// Stand-in for UnityEngine.Events (UnityEvent, UnityAction): serialized persistent calls (target + method name,
// called by reflection) and runtime listeners, invoked in that order; not the real engine.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    // One constant argument of a persistent call; the called method's parameter type picks which.
    [Serializable]
    internal class ArgumentCache
    {
        [SerializeField] private Object m_ObjectArgument;
        [SerializeField] private int m_IntArgument;
        [SerializeField] private float m_FloatArgument;
        [SerializeField] private string m_StringArgument;
        [SerializeField] private bool m_BoolArgument;

        internal static bool Fits(Type type)
        {
            return type == typeof(int) || type == typeof(float) || type == typeof(string) || type == typeof(bool)
                || typeof(Object).IsAssignableFrom(type);
        }

        internal object Value(Type type)
        {
            if (type == typeof(int)) return m_IntArgument;
            if (type == typeof(float)) return m_FloatArgument;
            if (type == typeof(string)) return m_StringArgument;
            if (type == typeof(bool)) return m_BoolArgument;
            return type.IsInstanceOfType(m_ObjectArgument) ? m_ObjectArgument : null;
        }
    }

    // A listener saved with the object: m_Target's method m_MethodName, called with the constant in
    // m_Arguments when there is one, else with the event's arguments, else with none.
    [Serializable]
    internal class PersistentCall
    {
        const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        [SerializeField] private Object m_Target;
        [SerializeField] private string m_MethodName;
        [SerializeField] private ArgumentCache m_Arguments;

        /// <summary>
        /// Unity gives each saved call a state (Off, EditorAndRuntime, RuntimeOnly) and a stored
        /// mode, so the method's form never changes; this stub has no state, so it runs every saved
        /// call, and it picks the form from m_Arguments and the target's overloads on each call.
        /// </summary>
        internal void Invoke(object[] args, Type[] argTypes)
        {
            // A destroyed or missing target is skipped, as in Unity.
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
                return;
            MethodInfo method;
            object[] values;
            if (m_Arguments != null)
            {
                method = Find(p => p.Length == 1 && ArgumentCache.Fits(p[0].ParameterType));
                values = method == null ? null : new[] { m_Arguments.Value(method.GetParameters()[0].ParameterType) };
            }
            else
            {
                method = Find(p => Accepts(p, argTypes));
                values = args;
                if (method == null)
                {
                    method = Find(p => p.Length == 0);
                    values = new object[0];
                }
            }
            if (method == null)
            {
                Debug.LogWarning("UnityEvent: " + m_Target.GetType().Name + " has no method '" + m_MethodName + "' for this event.");
                return;
            }
            method.Invoke(m_Target, BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        MethodInfo Find(Func<ParameterInfo[], bool> fits)
        {
            for (Type t = m_Target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Methods))
                {
                    if (m.Name == m_MethodName && fits(m.GetParameters()))
                        return m;
                }
            }
            return null;
        }

        static bool Accepts(ParameterInfo[] parameters, Type[] argTypes)
        {
            if (parameters.Length != argTypes.Length || argTypes.Length == 0)
                return false;
            for (int i = 0; i < argTypes.Length; i++)
            {
                if (!parameters[i].ParameterType.IsAssignableFrom(argTypes[i]))
                    return false;
            }
            return true;
        }
    }

    [Serializable]
    internal class PersistentCallGroup
    {
        [SerializeField] internal List<PersistentCall> m_Calls = new List<PersistentCall>();
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] private PersistentCallGroup m_PersistentCalls = new PersistentCallGroup();

        // The saved listeners run before the runtime ones, as in Unity.
        internal void InvokePersistent(object[] args, Type[] argTypes)
        {
            if (m_PersistentCalls == null || m_PersistentCalls.m_Calls == null)
                return;
            foreach (PersistentCall call in m_PersistentCalls.m_Calls.ToArray())
            {
                if (call != null)
                    call.Invoke(args, argTypes);
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            // List.Remove drops only the first matching delegate, unlike Unity's RemoveListener,
            // which removes every runtime listener with the same target and method.
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(new object[0], Type.EmptyTypes);
            // A copy, so listeners may add or remove listeners while being called.
            foreach (var call in listeners.ToArray())
            {
                if (call != null)
                    call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 }, new[] { typeof(T0) });
            foreach (var call in listeners.ToArray())
            {
                if (call != null)
                    call(arg0);
            }
        }
    }
}
