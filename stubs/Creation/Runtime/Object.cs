// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Object (the engine is not here): a
// node of a creative project's object tree, with named properties and a play/stop life cycle.
using System;
using System.Collections.Generic;
using LitJson;

namespace VeryFS.Creation.Runtime
{
    /// <summary>
    /// A node of the object tree. It has an id, a name, children, and properties registered by its
    /// type; the project initializes, plays, stops and destroys it. Nothing is drawn here.
    /// </summary>
    public class Object
    {
        /// <summary>Whether objects free what they can on low-memory devices.</summary>
        public static bool ProcessLowMemory;

        /// <summary>The context of the project that runs now (null when none runs).</summary>
        public static CreationContext context;

        private readonly List<Object> mChildren = new List<Object>();
        private readonly List<Property> mProperties = new List<Property>();
        private readonly Dictionary<string, Property> mCustomProperties = new Dictionary<string, Property>();
        private Object mParent;

        public Object(ObjectDefine define, string id)
        {
            Define = define;
            Id = id;
            Name = define != null ? define.Name : GetType().Name;
        }

        /// <summary>How objects of this type are made.</summary>
        public ObjectDefine Define { get; }

        /// <summary>The id, unique within the project.</summary>
        public string Id { get; }

        /// <summary>The name shown in the editor and used by scripts.</summary>
        public string Name { get; set; }

        /// <summary>The manager that made the object.</summary>
        public IObjectManager Manager { get; set; }

        /// <summary>Whether OnInitialize has run.</summary>
        public bool IsInitialized { get; protected set; }

        /// <summary>Whether the project is playing this object.</summary>
        public bool IsPlaying { get; private set; }

        /// <summary>Whether the object was destroyed.</summary>
        public bool IsDestroyed { get; private set; }

        /// <summary>The parent; setting it moves the object under the new parent.</summary>
        public Object Parent
        {
            get => mParent;
            set
            {
                if (mParent == value)
                {
                    return;
                }
                mParent?.mChildren.Remove(this);
                mParent = value;
                value?.mChildren.Add(this);
            }
        }

        /// <summary>The children, in order.</summary>
        public IReadOnlyList<Object> Children => mChildren;

        /// <summary>How many children there are.</summary>
        public int ChildNum => mChildren.Count;

        /// <summary>The child at <paramref name="index"/>.</summary>
        public Object GetChildAt(int index)
        {
            return mChildren[index];
        }

        /// <summary>Adds <paramref name="child"/> as the last child.</summary>
        public void AddChild(Object child)
        {
            child.Parent = this;
        }

        /// <summary>Registers a property of this object in a panel group.</summary>
        protected void RegisterProperty(PropertyGroup group, Property property)
        {
            property.owner = this;
            property.group = group;
            mProperties.Add(property);
        }

        /// <summary>The registered property named <paramref name="name"/>, or null.</summary>
        public Property GetProperty(string name)
        {
            return mProperties.Find(p => p.Name == name);
        }

        /// <summary>Whether the property panel shows <paramref name="p"/> now.</summary>
        public virtual bool IsActiveProperty(Property p)
        {
            return true;
        }

        /// <summary>Raised after a property's value changed.</summary>
        public event Action<Property> onPropertyChanged;

        /// <summary>Tells the object (OnPropertyValueChanged) and its listeners (onPropertyChanged) that <paramref name="prop"/> changed.</summary>
        public void NotifyPropertyChanged(Property prop)
        {
            OnPropertyValueChanged(prop);
            onPropertyChanged?.Invoke(prop);
        }

        /// <summary>Called when a property's value changes.</summary>
        public virtual void OnPropertyValueChanged(Property prop)
        {
        }

        /// <summary>Whether a custom (user-made) property named <paramref name="name"/> exists.</summary>
        public bool HasCustomProperty(string name)
        {
            return mCustomProperties.ContainsKey(name ?? string.Empty);
        }

        /// <summary>The custom property named <paramref name="name"/>, or null.</summary>
        public Property GetCustomProperty(string name)
        {
            mCustomProperties.TryGetValue(name ?? string.Empty, out var p);
            return p;
        }

        /// <summary>Visits this object and all below it, depth first, that are a <typeparamref name="T"/>.</summary>
        public void Traverse<T>(Action<T> visitor)
            where T : Object
        {
            if (this is T t)
            {
                visitor(t);
            }
            foreach (var child in mChildren.ToArray())
            {
                child.Traverse(visitor);
            }
        }

        /// <summary>Visits this object and every object below it, depth first.</summary>
        public void Traverse(Action<Object> visitor)
        {
            Traverse<Object>(visitor);
        }

        /// <summary>The first object (this or below, depth first) that matches, or null.</summary>
        public Object Select(Func<Object, bool> match)
        {
            if (match(this))
            {
                return this;
            }
            foreach (var child in mChildren)
            {
                var found = child.Select(match);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// A copy of this object and its children: same type, name and property values, new ids
        /// from the same manager (or the same ids when there is none). The copy is not initialized.
        /// </summary>
        public Object Clone()
        {
            var json = ToJson();
            return CloneFrom(json, Manager, null);
        }

        /// <summary>
        /// Makes an object tree from its saved form (see <see cref="ToJson"/>), through
        /// <paramref name="manager"/> when given (new ids) or keeping the saved ids.
        /// </summary>
        public static Object FromJson(JsonData json, IObjectManager manager)
        {
            return CloneFrom(json, manager, null);
        }

        private static Object CloneFrom(JsonData json, IObjectManager manager, Object parent)
        {
            var typeName = (string)json["type"];
            Type type = null;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(typeName);
                if (type != null)
                {
                    break;
                }
            }
            if (type == null)
            {
                throw new InvalidOperationException("Unknown object type " + typeName);
            }
            Object copy;
            if (manager != null)
            {
                copy = manager.New(type, (string)json["name"], json["properties"]);
            }
            else
            {
                copy = ObjectManager.GetDefine(type).Create((string)json["id"]);
                copy.Name = (string)json["name"];
                copy.ReadProperties(json["properties"]);
            }
            copy.Parent = parent;
            if (json.ContainsKey("children"))
            {
                var children = json["children"];
                for (int i = 0; i < children.Count; i++)
                {
                    CloneFrom(children[i], manager, copy);
                }
            }
            return copy;
        }

        /// <summary>Initializes this object and its children (as Initialize).</summary>
        public void StartInitialize()
        {
            Initialize();
        }

        /// <summary>Initializes this object and then its children.</summary>
        public void Initialize()
        {
            if (!IsInitialized)
            {
                OnInitialize();
                IsInitialized = true;
            }
            foreach (var child in mChildren.ToArray())
            {
                child.Initialize();
            }
        }

        /// <summary>Starts playing this object and its children.</summary>
        public void Play()
        {
            IsPlaying = true;
            OnPlay();
            foreach (var child in mChildren.ToArray())
            {
                child.Play();
            }
        }

        /// <summary>Stops this object and its children, putting back what playing changed.</summary>
        public void Stop()
        {
            foreach (var child in mChildren.ToArray())
            {
                child.Stop();
            }
            if (IsPlaying)
            {
                IsPlaying = false;
                OnStop();
            }
        }

        /// <summary>Destroys this object and its children and takes it out of the tree.</summary>
        public void Destroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            foreach (var child in mChildren.ToArray())
            {
                child.Destroy();
            }
            OnDestroy();
            IsDestroyed = true;
            Parent = null;
        }

        public virtual void OnInitialize()
        {
        }

        protected virtual void OnPlay()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>Sets the registered properties named in <paramref name="data"/>.</summary>
        public virtual void ReadProperties(JsonData data)
        {
            if (data == null || !data.IsObject)
            {
                return;
            }
            foreach (var p in mProperties)
            {
                if (data.ContainsKey(p.Name))
                {
                    p.SetRawValue(ToPlain(data[p.Name]));
                }
            }
        }

        /// <summary>Writes this object, its properties and its children (for saving).</summary>
        public virtual JsonData ToJson()
        {
            var json = new JsonData();
            json["type"] = GetType().FullName;
            json["id"] = Id;
            json["name"] = Name ?? string.Empty;
            var props = new JsonData();
            props.SetJsonType(JsonType.Object);
            foreach (var p in mProperties)
            {
                props[p.Name] = FromPlain(p.RawValue);
            }
            json["properties"] = props;
            var children = new JsonData();
            children.SetJsonType(JsonType.Array);
            foreach (var child in mChildren)
            {
                children.Add(child.ToJson());
            }
            json["children"] = children;
            return json;
        }

        private static object ToPlain(JsonData data)
        {
            if (data == null)
            {
                return null;
            }
            if (data.IsString)
            {
                return (string)data;
            }
            if (data.IsBoolean)
            {
                return (bool)data;
            }
            if (data.IsInt)
            {
                return (int)data;
            }
            if (data.IsLong)
            {
                return (long)data;
            }
            if (data.IsDouble)
            {
                return (double)data;
            }
            if (data.IsArray)
            {
                var numbers = new float[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    float.TryParse(data[i].ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out numbers[i]);
                }
                return numbers;
            }
            return data.ToJson();
        }

        private static JsonData FromPlain(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string s:
                    return new JsonData(s);
                case bool b:
                    return new JsonData(b);
                case int i:
                    return new JsonData(i);
                case long l:
                    return new JsonData(l);
                case float f:
                    return new JsonData((double)f);
                case double d:
                    return new JsonData(d);
                case UnityEngine.Vector2 v2:
                    return Numbers(v2.x, v2.y);
                case UnityEngine.Vector3 v3:
                    return Numbers(v3.x, v3.y, v3.z);
                case UnityEngine.Color c:
                    return Numbers(c.r, c.g, c.b, c.a);
                case Object o:
                    return new JsonData(o.Id);
                default:
                    return new JsonData(value.ToString());
            }
        }

        private static JsonData Numbers(params float[] values)
        {
            var arr = new JsonData();
            arr.SetJsonType(JsonType.Array);
            foreach (var v in values)
            {
                arr.Add(new JsonData((double)v));
            }
            return arr;
        }

        public override string ToString()
        {
            return $"{GetType().Name}({Name})";
        }
    }
}
