// Stand-in for Unity's UnityEngine.Shader (the engine is not here): a named shader; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader, known by name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        private Shader(string name)
        {
            this.name = name;
        }

        /// <summary>The shader of that name (every name is taken as built in).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Shader s;
            if (!shaders.TryGetValue(name, out s))
            {
                s = new Shader(name);
                shaders[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!propertyIds.TryGetValue(name, out id))
            {
                id = propertyIds.Count + 1;
                propertyIds[name] = id;
            }
            return id;
        }

        internal static string NameOfProperty(int id)
        {
            foreach (KeyValuePair<string, int> pair in propertyIds)
            {
                if (pair.Value == id)
                {
                    return pair.Key;
                }
            }
            return "#" + id;
        }

        public static void SetGlobalFloat(string name, float value)
        {
        }

        public static void SetGlobalColor(string name, Color value)
        {
        }

        public bool isSupported
        {
            get { return true; }
        }
    }
}
