// Stand-in for UnityEngine.GameObject (engine core): active flags, tag, layer, components, Find, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool selfActive = true;
        internal bool dormant;
        internal bool dontDestroyOnLoad;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asDormant)
        {
            this.name = name;
            dormant = asDormant;
            AddComponentInternal(typeof(Transform), false);
            if (!dormant) EngineLoop.RegisterGameObject(this);
        }

        public Transform transform { get { return transformRef; } }

        public GameObject gameObject { get { return this; } }

        /// <summary>
        /// Any int is stored as the layer here with no check, whereas Unity only accepts layers 0
        /// to 31 and logs an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get { return tagValue; }
            // Any non-empty string is accepted as a tag here, and null or empty falls back to
            // "Untagged"; Unity instead throws for a tag that is not defined in the Tag Manager.
            set { tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false here,
        /// while Unity logs an error for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) { return tagValue == tag; }

        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!selfActive || dormant || isDestroyed) return false;
                Transform p = transformRef.parentRef;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value || isDestroyed) return;
            selfActive = value;
            EngineLoop.RefreshSubtree(this);
        }

        // Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            return AddComponentInternal(componentType, true);
        }

        internal Component AddComponentInternal(Type type, bool withLifecycle)
        {
            if (typeof(Transform).IsAssignableFrom(type) && transformRef != null)
            {
                if (type.IsInstanceOfType(transformRef)) return transformRef;
                return ReplaceTransform(type);
            }
            if (withLifecycle)
            {
                // Only RequireComponent is honoured here, and DisallowMultipleComponent is not
                // checked, so a second copy is always added; Unity refuses the second copy and
                // logs an error.
                foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    {
                        if (r != null && GetComponent(r) == null) AddComponentInternal(r, true);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is Transform) transformRef = (Transform)c;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && !dormant)
            {
                EngineLoop.RegisterBehaviour(mb);
                if (withLifecycle) EngineLoop.RefreshBehaviour(mb);
            }
            return c;
        }

        // A RectTransform replaces the plain Transform, keeping its place in the hierarchy.
        Transform ReplaceTransform(Type type)
        {
            Transform old = transformRef;
            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.go = this;
            t.localPos = old.localPos;
            t.localRot = old.localRot;
            t.localScl = old.localScl;
            t.parentRef = old.parentRef;
            t.children.AddRange(old.children);
            foreach (Transform ch in t.children) ch.parentRef = t;
            if (t.parentRef != null)
            {
                int i = t.parentRef.children.IndexOf(old);
                t.parentRef.children[i] = t;
            }
            components[components.IndexOf(old)] = t;
            transformRef = t;
            old.isDestroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(typeof(T), result);
            return result.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> result = new List<Component>();
            CollectComponents(type, result);
            return result.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            CollectComponents(typeof(T), results);
        }

        internal void CollectComponents<T>(Type type, List<T> result)
        {
            foreach (Component c in components)
            {
                if (!c.isDestroyed && type.IsInstanceOfType(c)) result.Add((T)(object)c);
            }
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            Component c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                Component c = GetComponent(type);
                if (c != null) return c;
            }
            foreach (Transform child in transformRef.children)
            {
                Component c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            CollectInChildren(typeof(T), includeInactive, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(typeof(T), includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> result = new List<Component>();
            CollectInChildren(type, includeInactive, result);
            return result.ToArray();
        }

        internal void CollectInChildren<T>(Type type, bool includeInactive, List<T> result)
        {
            if (includeInactive || activeInHierarchy) CollectComponents(type, result);
            foreach (Transform child in transformRef.children)
            {
                child.gameObject.CollectInChildren(type, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>()
        {
            return GetComponentInParent<T>(false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            Component c = GetComponentInParent(typeof(T), includeInactive);
            return c == null ? default(T) : (T)(object)c;
        }

        public Component GetComponentInParent(Type type)
        {
            return GetComponentInParent(type, false);
        }

        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                GameObject g = t.gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                Component c = g.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInParent<T>()
        {
            return GetComponentsInParent<T>(false);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> result = new List<T>();
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.CollectComponents(typeof(T), result);
            }
            return result.ToArray();
        }

        // Messages

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = EngineLoop.Deliver(this, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = Broadcast(this, methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        static bool Broadcast(GameObject g, string methodName, object parameter)
        {
            if (!g.activeInHierarchy) return false;
            bool received = EngineLoop.Deliver(g, methodName, parameter);
            foreach (Transform child in g.transformRef.children.ToArray())
            {
                received |= Broadcast(child.gameObject, methodName, parameter);
            }
            return received;
        }

        public void SendMessageUpwards(string methodName)
        {
            SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, object value)
        {
            SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessageUpwards(string methodName, SendMessageOptions options)
        {
            SendMessageUpwards(methodName, null, options);
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = transformRef; t != null; t = t.parentRef)
            {
                received |= EngineLoop.Deliver(t.gameObject, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // Finding

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject root in EngineLoop.Roots())
                {
                    if (root.name != first || !root.activeInHierarchy) continue;
                    if (slash < 0) return root;
                    Transform t = root.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject g in EngineLoop.SceneObjects())
            {
                if (g.name == name && g.activeInHierarchy) return g;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in EngineLoop.SceneObjects())
            {
                if (g.tagValue == tag && g.activeInHierarchy) return g;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, whereas Unity throws a
        /// UnityException.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject g in EngineLoop.SceneObjects())
            {
                if (g.tagValue == tag && g.activeInHierarchy) result.Add(g);
            }
            return result.ToArray();
        }
    }
}
