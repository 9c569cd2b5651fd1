// Stand-in for Unity's UnityEngine.Shader (the engine is not here): a named shader; nothing is compiled.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader, known by name.</summary>
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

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
    }
}
