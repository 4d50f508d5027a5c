// Stand-in for UnityEngine.Resources (engine core): reads Resources/<path>.json|.csv|.txt next to the
// game assembly (or src/Resources above the current directory). JSON holds prefabs and ScriptableObjects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, string> index;
        static Dictionary<string, Type> types;

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string key = Normalize(path);
            Object asset = LoadAsset(key);
            if (asset != null) return Adapt(asset, systemTypeInstance);
            // A missing asset is not always null here: a GameObject or Object request gets a blank
            // GameObject named after the path, and another non-abstract type with a public
            // parameterless constructor gets a blank instance, each cached per type and path;
            // Unity's Load returns null for any missing asset.
            return Missing(key, systemTypeInstance);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) result.Add((T)o);
            return result.ToArray();
        }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string folder = Normalize(path);
            string prefix = folder.Length == 0 ? string.Empty : folder + "/";
            List<string> keys = new List<string>();
            foreach (string key in Index().Keys)
            {
                if (key.Equals(folder, StringComparison.OrdinalIgnoreCase) || key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) keys.Add(key);
            }
            keys.Sort(StringComparer.OrdinalIgnoreCase);
            List<Object> result = new List<Object>();
            foreach (string key in keys)
            {
                Object o = Adapt(LoadAsset(key), systemTypeInstance);
                if (o != null) result.Add(o);
            }
            return result.ToArray();
        }

        internal static void ClearCache()
        {
            cache.Clear();
            index = null;
        }

        static string Normalize(string path)
        {
            return (path ?? string.Empty).Replace('\\', '/').Trim('/');
        }

        static string LastSegment(string key)
        {
            int slash = key.LastIndexOf('/');
            return slash < 0 ? key : key.Substring(slash + 1);
        }

        static Object Adapt(Object asset, Type type)
        {
            if (asset == null || type == null || type.IsInstanceOfType(asset)) return asset;
            GameObject g = asset as GameObject;
            if (g != null && typeof(Component).IsAssignableFrom(type)) return g.GetComponent(type);
            return null;
        }

        // A missing gameplay prefab or data asset is reported; missing art loads as a blank object of its type.
        static Object Missing(string key, Type type)
        {
            string cacheKey = "?" + type.FullName + ":" + key;
            Object blank;
            if (cache.TryGetValue(cacheKey, out blank)) return blank;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                Debug.LogWarning("Resources: no asset at '" + key + "'; using a blank GameObject.");
                blank = new GameObject(LastSegment(key), true);
            }
            else if (typeof(Component).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)
                || type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null)
            {
                Debug.LogWarning("Resources: no " + type.Name + " at '" + key + "'.");
                return null;
            }
            else
            {
                blank = (Object)Activator.CreateInstance(type);
                blank.name = LastSegment(key);
            }
            cache[cacheKey] = blank;
            return blank;
        }

        // Files

        static Dictionary<string, string> Index()
        {
            if (index != null) return index;
            index = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string root = FindRoot();
            if (root == null) return index;
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext != ".json" && ext != ".csv" && ext != ".txt") continue;
                string rel = Path.GetRelativePath(root, file).Replace('\\', '/');
                string key = rel.Substring(0, rel.Length - ext.Length);
                if (!index.ContainsKey(key) || ext == ".json") index[key] = file;
            }
            return index;
        }

        static string FindRoot()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (Directory.Exists(beside)) return beside;
            for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
            {
                string candidate = Path.Combine(d.FullName, "src", "Resources");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        static Object LoadAsset(string key)
        {
            Object asset;
            if (cache.TryGetValue(key, out asset)) return asset;
            string file;
            if (!Index().TryGetValue(key, out file)) return null;
            if (!file.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                asset = new TextAsset(File.ReadAllText(file));
                asset.name = LastSegment(key);
                cache[key] = asset;
                return asset;
            }
            JObject json;
            try
            {
                json = JObject.Parse(File.ReadAllText(file));
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                Debug.LogError("Resources: '" + file + "' is not valid JSON: " + e.Message);
                return null;
            }
            if (json["prefab"] is JObject) return LoadPrefab(key, (JObject)json["prefab"]);
            if (json["type"] != null) return LoadTypedAsset(key, json);
            Debug.LogWarning("Resources: '" + key + "' is neither a prefab nor a typed asset.");
            return null;
        }

        // A ScriptableObject, or another asset type such as a Material, with its field values.
        static Object LoadTypedAsset(string key, JObject json)
        {
            Type type = FindType((string)json["type"]);
            if (type == null || type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                Debug.LogWarning("Resources: unknown asset type '" + json["type"] + "' in '" + key + "'.");
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = LastSegment(key);
            cache[key] = asset;
            if (json["fields"] is JObject) SetMembers(asset, (JObject)json["fields"], null);
            if (asset is ScriptableObject) ((ScriptableObject)asset).Awaken();
            return asset;
        }

        // Prefabs: all GameObjects and components first, then fields (so "ref" finds everything).
        static Object LoadPrefab(string key, JObject node)
        {
            List<KeyValuePair<Component, JObject>> pending = new List<KeyValuePair<Component, JObject>>();
            GameObject root = BuildObject(node, null, pending);
            cache[key] = root;
            foreach (KeyValuePair<Component, JObject> p in pending)
            {
                JToken enabled = p.Value["enabled"];
                if (enabled != null && enabled.Type == JTokenType.Boolean)
                {
                    if (p.Key is Behaviour) ((Behaviour)p.Key).enabledFlag = (bool)enabled;
                    else SetMember(p.Key, "enabled", enabled, root);
                }
                if (p.Value["fields"] is JObject) SetMembers(p.Key, (JObject)p.Value["fields"], root);
            }
            return root;
        }

        static GameObject BuildObject(JObject node, Transform parent, List<KeyValuePair<Component, JObject>> pending)
        {
            GameObject g = new GameObject((string)node["name"] ?? "GameObject", true);
            if (node["active"] != null) g.selfActive = (bool)node["active"];
            if (node["tag"] != null) g.tag = (string)node["tag"];
            if (node["layer"] != null) g.layer = (int)node["layer"];
            if (parent != null) g.transformRef.SetParentQuiet(parent);
            if (node["components"] is JArray)
            {
                foreach (JToken spec in (JArray)node["components"])
                {
                    Type type = FindType((string)spec["type"]);
                    if (type == null || !typeof(Component).IsAssignableFrom(type))
                    {
                        Debug.LogWarning("Resources: unknown component type '" + spec["type"] + "' on '" + g.name + "'.");
                        continue;
                    }
                    Component c = g.AddComponentInternal(type, false);
                    pending.Add(new KeyValuePair<Component, JObject>(c, (JObject)spec));
                }
            }
            Transform t = g.transformRef;
            if (node["position"] != null) t.localPos = (Vector3)Convert(node["position"], typeof(Vector3), null);
            if (node["rotation"] != null) t.localRot = (Quaternion)Convert(node["rotation"], typeof(Quaternion), null);
            if (node["scale"] != null) t.localScl = (Vector3)Convert(node["scale"], typeof(Vector3), null);
            foreach (Component c in g.components.ToArray())
            {
                foreach (RequireComponent req in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (Type r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    {
                        if (r != null && g.GetComponent(r) == null) g.AddComponentInternal(r, false);
                    }
                }
            }
            if (node["children"] is JArray)
            {
                foreach (JToken child in (JArray)node["children"]) BuildObject((JObject)child, g.transformRef, pending);
            }
            return g;
        }

        // Fields

        static void SetMembers(object target, JObject fields, GameObject prefabRoot)
        {
            foreach (JProperty p in fields.Properties()) SetMember(target, p.Name, p.Value, prefabRoot);
        }

        static void SetMember(object target, string name, JToken value, GameObject prefabRoot)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Members);
                if (f != null && !f.IsLiteral)
                {
                    f.SetValue(target, Convert(value, f.FieldType, prefabRoot));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, Members);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0)
                {
                    p.SetValue(target, Convert(value, p.PropertyType, prefabRoot));
                    return;
                }
            }
            Debug.LogWarning("Resources: " + target.GetType().Name + " has no field '" + name + "'.");
        }

        static float F(JArray a, int i, float fallback)
        {
            return i < a.Count ? (float)a[i] : fallback;
        }

        static object Convert(JToken token, Type type, GameObject prefabRoot)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (typeof(Object).IsAssignableFrom(type)) return ConvertObject(token, type, prefabRoot);
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.String) return Enum.Parse(type, (string)token, true);
                return Enum.ToObject(type, (long)token);
            }
            JArray a = token as JArray;
            if (a != null)
            {
                if (type == typeof(Vector3)) return new Vector3(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f));
                if (type == typeof(Vector2)) return new Vector2(F(a, 0, 0f), F(a, 1, 0f));
                if (type == typeof(Vector4)) return new Vector4(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f), F(a, 3, 0f));
                if (type == typeof(Quaternion))
                {
                    if (a.Count == 4) return new Quaternion(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f), F(a, 3, 1f));
                    return Quaternion.Euler(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f));
                }
                if (type == typeof(Color)) return new Color(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f), F(a, 3, 1f));
                if (type == typeof(Rect)) return new Rect(F(a, 0, 0f), F(a, 1, 0f), F(a, 2, 0f), F(a, 3, 0f));
                if (type.IsArray)
                {
                    Type et = type.GetElementType();
                    Array arr = Array.CreateInstance(et, a.Count);
                    for (int i = 0; i < a.Count; i++) arr.SetValue(Convert(a[i], et, prefabRoot), i);
                    return arr;
                }
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type et = type.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(type);
                    foreach (JToken item in a) list.Add(Convert(item, et, prefabRoot));
                    return list;
                }
            }
            JObject o = token as JObject;
            if (o != null && type != typeof(object) && !type.IsPrimitive && type != typeof(string)
                && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                object instance = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                SetMembers(instance, o, prefabRoot);
                return instance;
            }
            return token.ToObject(type);
        }

        static object ConvertObject(JToken token, Type type, GameObject prefabRoot)
        {
            JObject o = token as JObject;
            if (token.Type == JTokenType.String) return Load((string)token, type);
            if (o != null && o["asset"] != null) return Load((string)o["asset"], type);
            if (o != null && o["ref"] != null)
            {
                if (prefabRoot == null) return null;
                string path = (string)o["ref"];
                Transform t = path.Length == 0 ? prefabRoot.transformRef : prefabRoot.transformRef.Find(path);
                if (t == null)
                {
                    Debug.LogWarning("Resources: no object '" + path + "' in prefab '" + prefabRoot.name + "'.");
                    return null;
                }
                // "component": "SettingsUI" names the component, e.g. for a persistent call's Object-typed target.
                if (o["component"] != null)
                {
                    Type ct = FindType((string)o["component"]);
                    Component c = ct == null ? null : t.gameObject.GetComponent(ct);
                    if (c == null) Debug.LogWarning("Resources: no " + o["component"] + " on '" + path + "' in prefab '" + prefabRoot.name + "'.");
                    return type.IsInstanceOfType(c) ? c : null;
                }
                if (type.IsInstanceOfType(t.gameObject)) return t.gameObject;
                return t.gameObject.GetComponent(type);
            }
            // A sub-asset of a named type, e.g. a state's behaviour: { "type": "CockroachStateIdle", "fields": { ... } }.
            Type sub = o != null && o["type"] != null ? FindType((string)o["type"]) : null;
            if (sub != null && type.IsAssignableFrom(sub) && typeof(ScriptableObject).IsAssignableFrom(sub))
            {
                Object asset = (Object)Activator.CreateInstance(sub, true);
                if (o["fields"] is JObject) SetMembers(asset, (JObject)o["fields"], prefabRoot);
                return asset;
            }
            if (o != null && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
            {
                Object inline = (Object)Activator.CreateInstance(type, true);
                SetMembers(inline, o, prefabRoot);
                return inline;
            }
            return null;
        }

        // Types by full name ("Photon.Pun.PhotonView") or simple name ("Egg"), the game's assembly first.
        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                List<Assembly> assemblies = new List<Assembly> { typeof(Object).Assembly };
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!assemblies.Contains(asm) && !asm.IsDynamic) assemblies.Add(asm);
                }
                foreach (Assembly asm in assemblies)
                {
                    Type[] all;
                    try { all = asm.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { all = e.Types; }
                    foreach (Type t in all)
                    {
                        if (t == null || !typeof(Object).IsAssignableFrom(t)) continue;
                        if (t.FullName != null && !types.ContainsKey(t.FullName)) types[t.FullName] = t;
                        if (t.FullName != null && !types.ContainsKey(t.FullName.Replace('+', '.'))) types[t.FullName.Replace('+', '.')] = t;
                        if (!types.ContainsKey(t.Name)) types[t.Name] = t;
                    }
                }
            }
            Type found;
            return types.TryGetValue(name, out found) ? found : null;
        }
    }
}
