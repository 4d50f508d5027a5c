// Stand-in for UnityEngine.Shader: a named asset; nothing is compiled or drawn; not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        public Shader()
        {
        }

        /// <summary>
        /// An unknown name makes and keeps a new Shader here; Unity returns null for it.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader();
                shader.name = name;
                shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out var id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }
    }
}
