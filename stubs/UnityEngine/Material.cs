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

        public string[] shaderKeywords
        {
            get { return new List<string>(keywords).ToArray(); }
            set
            {
                keywords.Clear();
                keywords.UnionWith(value);
            }
        }

        private T Get<T>(string key, T fallback)
        {
            object v;
            return properties.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public bool HasProperty(int nameID) { return HasProperty(Shader.NameOfProperty(nameID)); }
        public bool HasColor(string name) { object v; return properties.TryGetValue(name, out v) && v is Color; }
        public bool HasFloat(string name) { object v; return properties.TryGetValue(name, out v) && v is float; }
        public bool HasTexture(string name) { object v; return properties.TryGetValue(name, out v) && v is Texture; }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetColor(int nameID, Color value) { SetColor(Shader.NameOfProperty(nameID), value); }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public Color GetColor(int nameID) { return GetColor(Shader.NameOfProperty(nameID)); }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.NameOfProperty(nameID), value); }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.NameOfProperty(nameID)); }
        public void SetInt(string name, int value) { properties[name] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetVector(string name, Vector4 value) { properties[name] = value; }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.NameOfProperty(nameID), value); }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.NameOfProperty(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.NameOfProperty(nameID)); }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            foreach (KeyValuePair<string, object> pair in mat.properties)
            {
                properties[pair.Key] = pair.Value;
            }
        }
    }
}
