// Stand-in for Unity's UnityEngine.Material (the engine is not here): a shader with named
// properties (colours, floats, vectors, textures) kept in dictionaries.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A shader plus its property values.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        /// <summary>
        /// Copies the shader, name, stored properties and keywords, but leaves renderQueue,
        /// mainTextureOffset and mainTextureScale at their defaults; Unity's copy constructor also
        /// carries over the main texture's offset and scale.
        /// </summary>
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> pair in source.properties)
            {
                properties[pair.Key] = pair.Value;
            }
            keywords.UnionWith(source.keywords);
        }

        internal override Object CloneObject()
        {
            Material copy = new Material(this);
            copy.renderQueue = renderQueue;
            copy.mainTextureOffset = mainTextureOffset;
            copy.mainTextureScale = mainTextureScale;
            return copy;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset { get; set; }

        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        private T Get<T>(string key, T fallback)
        {
            object v;
            return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }
        /// <summary>
        /// True here only after SetColor has stored a Color under that name; Unity's HasColor
        /// instead asks whether the material's shader declares a colour property of that name.
        /// </summary>
        public bool HasColor(string name) { object v; return properties.TryGetValue(name, out v) && v is Color; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
    }
}
