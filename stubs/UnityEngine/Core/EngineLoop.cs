// Engine stand-in's frame driver (not a Unity type): the host calls Step(dt) once a frame.
// It runs the lifecycle, physics steps (FixedUpdate, trigger and collision messages), coroutines, Invoke
// and end-of-frame destroys, and keeps the scene's object lists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        class PendingDestroy
        {
            public Object target;
            public float due;
        }

        class Invocation
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
            public bool cancelled;
        }

        /// <summary>Set by Application.Quit; the host stops its loop when it is true.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Runs one frame of deltaTime seconds (real time; scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime)
        {
            RunInitializers(false);
            RunInitializers(true);
            Time.Advance(deltaTime);

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.onEnableCalled && !mb.started && !mb.isDestroyed)
                {
                    mb.started = true;
                    CallLifecycle(mb, "Start");
                }
            }

            while (Time.NextFixedStep())
            {
                RunMessage("FixedUpdate");
                Physics.Simulate();
                ResumeCoroutines(WaitPhase.FixedUpdate);
            }
            RunMessage("Update");
            RunInvokes();
            ResumeCoroutines(WaitPhase.Frame);
            RunMessage("LateUpdate");
            // End-of-frame coroutines resume here right after LateUpdate and before the delayed
            // destroys, since this loop renders nothing. Unity resumes them after the frame has
            // been rendered.
            ResumeCoroutines(WaitPhase.EndOfFrame);
            RunDestroys();
            Input.EndFrame();
        }

        /// <summary>Destroys every object (DontDestroyOnLoad ones too), clears the loaded assets and resets Time, input and the scene.</summary>
        public static void Reset()
        {
            foreach (GameObject g in Roots()) DestroyNow(g);
            gameObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            Time.ResetTime();
            Physics.ResetContacts();
            Input.ResetInput();
            Resources.ClearCache();
            SceneManager.ResetScenes();
            QuitRequested = false;
        }

        static bool beforeLoadDone, afterLoadDone;

        // Runs the [RuntimeInitializeOnLoadMethod] static methods once: those before the first scene load, or the others after it.
        internal static void RunInitializers(bool afterLoad)
        {
            if (afterLoad ? afterLoadDone : beforeLoadDone) return;
            if (afterLoad) afterLoadDone = true;
            else beforeLoadDone = true;
            // Only this stub's own assembly is searched for [RuntimeInitializeOnLoadMethod]
            // methods. Unity searches all of the project's script assemblies.
            foreach (Assembly asm in new[] { typeof(EngineLoop).Assembly })
            {
                foreach (Type t in asm.GetTypes())
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        // A marked method that takes parameters is skipped here and nothing is
                        // logged.
                        if (a == null || m.GetParameters().Length != 0) continue;
                        // Every load type other than AfterSceneLoad runs in the before-load pass.
                        // So the finer stages that Unity keeps apart, such as
                        // SubsystemRegistration or BeforeSplashScreen, are not told apart here.
                        if ((a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterLoad) SafeInvoke(m, null, null);
                    }
                }
            }
        }

        // Registries

        internal static void RegisterGameObject(GameObject g)
        {
            gameObjects.Add(g);
        }

        internal static void RegisterBehaviour(MonoBehaviour mb)
        {
            object[] attrs = mb.GetType().GetCustomAttributes(typeof(DefaultExecutionOrder), true);
            // Only [DefaultExecutionOrder] sets the order here, and the Script Execution Order
            // from Unity's Project Settings has no counterpart. Behaviours with equal order keep
            // the order in which they were registered, because insertion goes after every entry
            // whose order is not greater.
            mb.executionOrder = attrs.Length > 0 ? ((DefaultExecutionOrder)attrs[0]).order : 0;
            int i = behaviours.Count;
            while (i > 0 && behaviours[i - 1].executionOrder > mb.executionOrder) i--;
            behaviours.Insert(i, mb);
        }

        internal static List<GameObject> SceneObjects()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in gameObjects)
            {
                if (!g.isDestroyed && !g.dormant) list.Add(g);
            }
            return list;
        }

        internal static List<GameObject> Roots()
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject g in gameObjects)
            {
                if (!g.isDestroyed && !g.dormant && g.transformRef.parentRef == null) list.Add(g);
            }
            return list;
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject g in SceneObjects())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g))
                {
                    result.Add(g);
                }
                else
                {
                    foreach (Component c in g.components)
                    {
                        if (!c.isDestroyed && type.IsInstanceOfType(c)) result.Add(c);
                    }
                }
                if (firstOnly && result.Count > 0) break;
            }
            return result;
        }

        // Lifecycle

        internal static void RefreshSubtree(GameObject g)
        {
            if (g.dormant || g.isDestroyed) return;
            foreach (Component c in g.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) RefreshBehaviour(mb);
            }
            foreach (Transform child in g.transformRef.children.ToArray())
            {
                RefreshSubtree(child.gameObject);
            }
        }

        // Calls Awake/OnEnable/OnDisable as the behaviour's effective state requires.
        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            if (mb.isDestroyed || mb.go == null || mb.go.dormant) return;
            bool goActive = mb.go.activeInHierarchy;
            if (goActive && !mb.awoken)
            {
                mb.awoken = true;
                CallLifecycle(mb, "Awake");
                goActive = mb.go.activeInHierarchy;
            }
            bool shouldEnable = goActive && mb.enabledFlag && !mb.isDestroyed;
            if (shouldEnable && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                CallLifecycle(mb, "OnEnable");
            }
            else if (!shouldEnable && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                CallLifecycle(mb, "OnDisable");
            }
            if (!mb.go.activeInHierarchy) StopAllCoroutines(mb);
        }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.onEnableCalled && mb.started && !mb.isDestroyed) CallLifecycle(mb, message);
            }
        }

        internal static void CallLifecycle(MonoBehaviour mb, string message)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            object result = SafeInvoke(m, mb, null);
            IEnumerator routine = result as IEnumerator;
            // Here any lifecycle message that returns an IEnumerator is started as a coroutine,
            // including Awake, OnEnable, Update and LateUpdate. Unity runs only some messages as
            // coroutines, such as Start and the collision and trigger callbacks.
            if (routine != null && !mb.isDestroyed && mb.go.activeInHierarchy) StartCoroutine(mb, routine, null);
        }

        internal static object SafeInvoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // A parameterless method of this name on the type or its bases (private ones included), up to MonoBehaviour.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            (Type, string) key = (type, name);
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(name, AnyInstance, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        static readonly Dictionary<(Type, string, Type), MethodInfo> messageCache = new Dictionary<(Type, string, Type), MethodInfo>();

        // A method taking no argument or one argument compatible with value (SendMessage, Invoke, StartCoroutine(string)).
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            (Type, string, Type) key = (type, name, value == null ? null : value.GetType());
            MethodInfo found;
            if (!messageCache.TryGetValue(key, out found))
                messageCache[key] = found = LookUpMessage(type, name, value);
            return found;
        }

        static MethodInfo LookUpMessage(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                MethodInfo noArg = null;
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    if (m.Name != name) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                    if (ps.Length == 0) noArg = m;
                }
                if (noArg != null) return noArg;
            }
            return null;
        }

        // SendMessage to every MonoBehaviour of the object; true if one had the method.
        internal static bool Deliver(GameObject g, string methodName, object value)
        {
            bool received = false;
            if (!g.activeInHierarchy) return false;
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.isDestroyed) continue;
                MethodInfo m = FindMessage(c.GetType(), methodName, value);
                if (m == null) continue;
                received = true;
                SafeInvoke(m, c, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            return received;
        }

        // Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new PendingDestroy { target = obj, due = Time.time + Math.Max(0f, delay) });
        }

        static void RunDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (PendingDestroy p in pendingDestroys.ToArray())
                {
                    if (p.due > Time.time) continue;
                    pendingDestroys.Remove(p);
                    any = true;
                    if (!p.target.isDestroyed) DestroyNow(p.target);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            GameObject g = obj as GameObject;
            GameObject owner = g ?? (obj is Component ? ((Component)obj).go : null);
            if (owner != null && owner.dormant)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (g != null)
            {
                List<GameObject> subtree = new List<GameObject>();
                Collect(g, subtree);
                foreach (GameObject s in subtree)
                {
                    foreach (Component c in s.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.onEnableCalled)
                        {
                            mb.onEnableCalled = false;
                            CallLifecycle(mb, "OnDisable");
                        }
                    }
                }
                foreach (GameObject s in subtree)
                {
                    foreach (Component c in s.components.ToArray())
                    {
                        MonoBehaviour mb = c as MonoBehaviour;
                        if (mb != null && mb.awoken && !mb.isDestroyed) CallLifecycle(mb, "OnDestroy");
                    }
                }
                if (g.transformRef.parentRef != null) g.transformRef.parentRef.children.RemoveAll(t => ReferenceEquals(t, g.transformRef));
                foreach (GameObject s in subtree)
                {
                    foreach (Component c in s.components) ForgetComponent(c);
                    s.isDestroyed = true;
                }
                gameObjects.RemoveAll(x => x.isDestroyed);
                behaviours.RemoveAll(x => x.isDestroyed);
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = comp as MonoBehaviour;
                if (mb != null && mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    CallLifecycle(mb, "OnDisable");
                }
                if (mb != null && mb.awoken) CallLifecycle(mb, "OnDestroy");
                ForgetComponent(comp);
                behaviours.RemoveAll(x => x.isDestroyed);
                if (comp.go != null) comp.go.components.RemoveAll(x => ReferenceEquals(x, comp));
                return;
            }
            obj.isDestroyed = true;
        }

        static void Collect(GameObject g, List<GameObject> list)
        {
            list.Add(g);
            foreach (Transform c in g.transformRef.children) Collect(c.gameObject, list);
        }

        static void ForgetComponent(Component c)
        {
            c.isDestroyed = true;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            StopAllCoroutines(mb);
            CancelInvoke(mb, null);
        }

        // Invoke

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { target = mb, method = method, due = Time.time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (Invocation i in invokes)
            {
                if (i.target == (object)mb && (method == null || i.method == method)) i.cancelled = true;
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            return invokes.Exists(i => !i.cancelled && i.target == (object)mb && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.cancelled || i.due > Time.time) continue;
                if (i.target.isDestroyed)
                {
                    i.cancelled = true;
                    continue;
                }
                if (i.repeat > 0f) i.due += i.repeat;
                else i.cancelled = true;
                MethodInfo m = FindMethod(i.target.GetType(), i.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.target.GetType().Name + "." + i.method + " couldn't be called.");
                else SafeInvoke(m, i.target, null);
            }
            invokes.RemoveAll(i => i.cancelled);
        }

        // Coroutines

        internal enum WaitPhase { Frame, FixedUpdate, EndOfFrame }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine handle, string methodName)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner != (object)owner) continue;
                if ((routine != null && co.routine == routine) || (handle != null && co == (object)handle) || (methodName != null && co.methodName == methodName))
                {
                    co.done = true;
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
            {
                if (co.owner == (object)owner) co.done = true;
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void ResumeCoroutines(WaitPhase phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.phase != phase) continue;
                if (co.owner.isDestroyed)
                {
                    co.done = true;
                    continue;
                }
                if (phase != WaitPhase.EndOfFrame && co.yieldFrame >= Time.frameCount) continue;
                if (co.waitCoroutine != null && !co.waitCoroutine.done) continue;
                if (co.waitOperation != null && !co.waitOperation.isDone) continue;
                if (co.resumeTime > Time.time) continue;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // Like Unity, a coroutine waiting on another one resumes as soon as that one ends.
        static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (!co.done && co.waitCoroutine == (object)finished && !co.owner.isDestroyed) Advance(co);
            }
        }

        // Runs the coroutine until its next yield and records what it waits for.
        static void Advance(Coroutine co)
        {
            co.waitCoroutine = null;
            co.waitOperation = null;
            co.resumeTime = 0f;
            co.phase = WaitPhase.Frame;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        ResumeWaiters(co);
                    }
                    continue;
                }
                object y = top.Current;
                co.yieldFrame = Time.frameCount;
                if (y is IEnumerator)
                {
                    co.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is WaitForFixedUpdate) co.phase = WaitPhase.FixedUpdate;
                else if (y is WaitForEndOfFrame) co.phase = WaitPhase.EndOfFrame;
                else if (y is Coroutine) co.waitCoroutine = (Coroutine)y;
                else if (y is AsyncOperation) co.waitOperation = (AsyncOperation)y;
                return;
            }
        }
    }
}
