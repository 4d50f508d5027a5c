// Stand-in for UnityEngine.Material: keeps its shader, properties and keywords; draws nothing; not the real engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        // Name/value lists (not dictionaries) so that Instantiate copies them deeply.
        [Serializable]
        private class Property<T>
        {
            public string name;
            public T value;
        }

        [SerializeField] private Shader m_Shader;
        [SerializeField] private List<Property<Color>> colors = new List<Property<Color>>();
        [SerializeField] private List<Property<float>> floats = new List<Property<float>>();
        [SerializeField] private List<Property<Vector4>> vectors = new List<Property<Vector4>>();
        [SerializeField] private List<Property<Texture>> textures = new List<Property<Texture>>();
        [SerializeField] private List<Property<Vector2>> textureOffsets = new List<Property<Vector2>>();
        [SerializeField] private List<string> keywords = new List<string>();

        // The renderer that made this copy through Renderer.material, if any.
        internal Renderer instanceOwner;

        public Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            m_Shader = source.m_Shader;
            colors = Copy(source.colors);
            floats = Copy(source.floats);
            vectors = Copy(source.vectors);
            textures = Copy(source.textures);
            textureOffsets = Copy(source.textureOffsets);
            keywords = new List<string>(source.keywords);
        }

        private static List<Property<T>> Copy<T>(List<Property<T>> list)
        {
            var copy = new List<Property<T>>();
            foreach (var p in list)
                copy.Add(new Property<T> { name = p.name, value = p.value });
            return copy;
        }

        private static void Set<T>(List<Property<T>> list, string name, T value)
        {
            foreach (var p in list)
            {
                if (p.name == name)
                {
                    p.value = value;
                    return;
                }
            }
            list.Add(new Property<T> { name = name, value = value });
        }

        private static bool TryGet<T>(List<Property<T>> list, string name, out T value)
        {
            foreach (var p in list)
            {
                if (p.name == name)
                {
                    value = p.value;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        private static bool Has<T>(List<Property<T>> list, string name)
        {
            return TryGet(list, name, out T _);
        }

        public Shader shader
        {
            get
            {
                if (m_Shader == null)
                    m_Shader = Shader.Find("Standard");
                return m_Shader;
            }
            set { m_Shader = value; }
        }

        public Color color
        {
            // The colour is always read from the _Color property here. Unity instead uses the
            // colour property that the shader marks as main, and falls back to _Color only when
            // none is marked.
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            // The texture is always read from the _MainTex property here. Unity instead uses the
            // texture property that the shader marks as main, and falls back to _MainTex only when
            // none is marked.
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        // A property exists once something has set it.
        public bool HasProperty(string name)
        {
            // Unity answers from the shader's declared properties. Here a property that the shader
            // declares but that was never set gives false, and the shader is not consulted at all.
            return Has(colors, name) || Has(floats, name) || Has(vectors, name) || Has(textures, name) || Has(textureOffsets, name);
        }

        public void SetColor(string name, Color value)
        {
            Set(colors, name, value);
        }

        public Color GetColor(string name)
        {
            return TryGet(colors, name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            Set(floats, name, value);
        }

        public float GetFloat(string name)
        {
            return TryGet(floats, name, out float value) ? value : 0f;
        }

        public void SetVector(string name, Vector4 value)
        {
            Set(vectors, name, value);
        }

        public Vector4 GetVector(string name)
        {
            return TryGet(vectors, name, out Vector4 value) ? value : Vector4.zero;
        }

        public void SetTexture(string name, Texture value)
        {
            Set(textures, name, value);
        }

        public Texture GetTexture(string name)
        {
            return TryGet(textures, name, out Texture value) ? value : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Set(textureOffsets, name, value);
        }

        public Vector2 GetTextureOffset(string name)
        {
            return TryGet(textureOffsets, name, out Vector2 value) ? value : Vector2.zero;
        }

        public void EnableKeyword(string keyword)
        {
            if (!keywords.Contains(keyword))
                keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keywords.Contains(keyword);
        }

        public bool SetPass(int pass)
        {
            // This always reports success and prepares nothing. Unity activates the pass for
            // immediate drawing and returns false when it cannot.
            return true;
        }
    }
}
