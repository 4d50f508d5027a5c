// Engine stand-in's Instantiate (not a Unity type): deep-copies a hierarchy, its components' fields,
// and points references inside the copied hierarchy at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Keep = new object();

        internal static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcRoot = original as GameObject;
            if (srcRoot == null && original is Component) srcRoot = ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (srcRoot == null)
            {
                Object copy = original.ShallowCopy();
                copy.NewInstanceId();
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            List<GameObject> created = new List<GameObject>();
            GameObject root = CloneObject(srcRoot, map, created);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            root.name = srcRoot.name + "(Clone)";
            if (parent != null) root.transformRef.SetParentQuiet(parent);
            if (setPose)
            {
                root.transformRef.position = pos;
                root.transformRef.rotation = rot;
            }
            else if (worldStays)
            {
                root.transformRef.position = srcRoot.transformRef.position;
                root.transformRef.rotation = srcRoot.transformRef.rotation;
            }
            foreach (GameObject g in created)
            {
                g.dormant = false;
                EngineLoop.RegisterGameObject(g);
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour) EngineLoop.RegisterBehaviour((MonoBehaviour)c);
                }
            }
            EngineLoop.RefreshSubtree(root);
            return map[original];
        }

        static GameObject CloneObject(GameObject src, Dictionary<Object, Object> map, List<GameObject> created)
        {
            GameObject g = new GameObject(src.name, true);
            created.Add(g);
            g.tag = src.tag;
            g.layer = src.layer;
            g.selfActive = src.selfActive;
            map[src] = g;
            foreach (Component c in src.components)
            {
                if (c.isDestroyed) continue;
                Component copy = g.AddComponentInternal(c.GetType(), false);
                if (c is Transform)
                {
                    Transform t = (Transform)copy;
                    t.localPos = ((Transform)c).localPos;
                    t.localRot = ((Transform)c).localRot;
                    t.localScl = ((Transform)c).localScl;
                }
                if (c is Behaviour) ((Behaviour)copy).enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in src.transformRef.children)
            {
                GameObject cg = CloneObject(child.gameObject, map, created);
                cg.transformRef.parentRef = g.transformRef;
                g.transformRef.children.Add(cg.transformRef);
            }
            return g;
        }

        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            CopyFields(src, dst, map, 0);
        }

        /// <summary>
        /// Every instance field except readonly and const ones is copied, including private and
        /// [NonSerialized] ones. Unity's Instantiate copies only the fields it serializes and
        /// leaves the copy's other fields as its constructor set them.
        /// </summary>
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && !IsCoreType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsInitOnly || f.IsLiteral) continue;
                    object v = CopyValue(f.GetValue(src), f.FieldType, map, depth);
                    if (v != Keep) f.SetValue(dst, v);
                }
            }
        }

        // Unity-serializable values are copied deeply; other references (dictionaries, delegates) keep the copy's own.
        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type type = v.GetType();
            if (type.IsValueType || type == typeof(string)) return v;
            if (depth >= 10) return Keep;
            if (type.IsArray)
            {
                Array a = (Array)v;
                Type et = type.GetElementType();
                if (a.Rank != 1 || !Copyable(et)) return Keep;
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), et, map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                if (!Copyable(et)) return Keep;
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)v) list.Add(CopyValue(item, et, map, depth + 1));
                return list;
            }
            if (IsSerializableType(type) && !typeof(Delegate).IsAssignableFrom(type) && !(v is IEnumerable))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(v, copy, map, depth + 1);
                return copy;
            }
            return Keep;
        }

        static bool IsSerializableType(Type t)
        {
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool Copyable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            return IsSerializableType(t) || (t.IsArray && t.GetArrayRank() == 1) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        }
    }
}
