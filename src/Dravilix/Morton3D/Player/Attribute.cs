/*
 * Builds sets of named, typed settings from a configuration source. Callers first register each
 * setting on AttributeFactory with a name, a type, an optional config key and a default. Create
 * then walks the registrations in order, reads each key from the IConfig with its default, and
 * wraps the results in an Attributes collection. Attributes keeps both the ordered array and a
 * name-keyed dictionary over the same Attribute objects. The typed getters convert through the
 * AttributeValue helpers, so an Int setting can also be read as a float, bool or string.
 */
using System;
using System.Collections.Generic;

namespace Dravilix.Morton3D.Player
{
    public class Attribute
    {
        public enum Type
        {
            Int,
            Float,
            String,
            Boolean,
            StringArray
        }

        public string name;
        public Type type;
        /// <summary>
        /// Create pairs this with type through its switch: Int gets IntValue, StringArray gets
        /// ArrayValue&lt;StringValue&gt;, and so on.
        /// </summary>
        public AttributeValue value;
    }

    public class Attributes
    {
        public readonly Attribute[] attributes;

        /// <summary>
        /// Built once in the constructor and shares its Attribute instances with the attributes
        /// array, so a value changed through one view is seen through the other.
        /// </summary>
        private readonly Dictionary<string, Attribute> _dict = new Dictionary<string, Attribute>();

        public Attributes(Attribute[] attrs)
        {
            attributes = attrs;
            // Names must be unique, because Dictionary.Add throws ArgumentException on a repeated
            // name; the factory's duplicate check keeps the sets it creates within this rule.
            foreach (var attr in attributes)
            {
                _dict.Add(attr.name, attr);
            }
        }

        public Attribute GetAttribute(string name)
        {
            if (_dict.TryGetValue(name, out var attr))
            {
                return attr;
            }

            return null;
        }

        /// <summary>
        /// These getters expect a known name, since they dereference the lookup result directly.
        /// Only a null value falls back, to null, 0 or false. Conversion follows AttributeValue, so
        /// GetIntValue on a FloatValue of 2.9 returns 2.
        /// </summary>
        public string GetStringValue(string name)
        {
            return GetAttribute(name).value?.ToString();
        }

        public int GetIntValue(string name)
        {
            return GetAttribute(name).value?.ToInt() ?? 0;
        }

        public float GetFloatValue(string name)
        {
            return GetAttribute(name).value?.ToFloat() ?? 0;
        }

        public bool GetBoolValue(string name)
        {
            return GetAttribute(name).value?.ToBoolean() ?? false;
        }

        public int Count => attributes.Length;

        public Attribute this[int idx] => attributes[idx];
    }

    public class AttributeFactory
    {
        private readonly List<Item> _items = new List<Item>();

        public void Register(string name, Attribute.Type type, string key, AttributeValue defaultValue)
        {
            // A null or empty key means the config entry has the same name as the attribute.
            if (string.IsNullOrEmpty(key))
                key = name;

            // Duplicates are found by name only, with a linear scan; two names may still share one
            // key and then read the same config entry.
            if (_items.Find(item => item.name == name) != null)
            {
                throw new Exception("AttributeFactory.Register: " + name + " is exists");
            }

            _items.Add(new Item {name = name, key = key, type = type, defaultValue = defaultValue});
        }

        public void RegisterInt(string name, int defaultValue = 0, string key = null)
        {
            Register(name, Attribute.Type.Int, key, new IntValue {value = defaultValue});
        }

        public void RegisterFloat(string name, float defaultValue = 0, string key = null)
        {
            Register(name, Attribute.Type.Float, key, new FloatValue {value = defaultValue});
        }

        public void RegisterString(string name, string defaultValue = "", string key = null)
        {
            Register(name, Attribute.Type.String, key, new StringValue {value = defaultValue});
        }

        public void RegisterBoolean(string name, bool defaultValue = false, string key = null)
        {
            Register(name, Attribute.Type.Boolean, key, new BooleanValue {value = defaultValue});
        }

        public void RegisterStringArray(string name, string key = null)
        {
            Register(name, Attribute.Type.StringArray, key, null);
        }

        /// <summary>
        /// Builds a fresh set on every call, in registration order, so index positions match the
        /// Register call order. For example, RegisterInt("level", 1) followed by Create reads key
        /// "level" with fallback 1 into an IntValue at index 0.
        /// </summary>
        public Attributes Create(Config.IConfig config)
        {
            List<Attribute> attrs = new List<Attribute>();
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                var attr = new Attribute
                {
                    name = item.name, type = item.type
                };

                switch (item.type)
                {
                    case Attribute.Type.Int:
                        attr.value = new IntValue {value = config.ReadInt(item.key, item.defaultValue?.ToInt() ?? 0)};
                        break;
                    case Attribute.Type.Float:
                        attr.value = new FloatValue
                            {value = config.ReadSingle(item.key, item.defaultValue?.ToFloat() ?? 0)};
                        break;
                    case Attribute.Type.String:
                        attr.value = new StringValue
                            {value = config.ReadString(item.key, item.defaultValue?.ToString() ?? "")};
                        break;
                    case Attribute.Type.Boolean:
                        attr.value = new BooleanValue
                            {value = config.ReadBool(item.key, item.defaultValue?.ToBoolean() ?? false)};
                        break;
                    // Each string read is wrapped in its own StringValue inside a new ArrayValue;
                    // no default is passed, since string arrays register none.
                    case Attribute.Type.StringArray:
                        var arr = new ArrayValue<StringValue>();
                        var strings = config.ReadStringArray(item.key);
                        foreach (var s in strings)
                        {
                            arr.Add(new StringValue {value = s});
                        }

                        attr.value = arr;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                attrs.Add(attr);
            }

            return new Attributes(attrs.ToArray());
        }


        /// <summary>
        /// One registration record; key is already resolved to name when none was given.
        /// </summary>
        public class Item
        {
            public string name;
            public string key;
            public Attribute.Type type;
            public AttributeValue defaultValue;
        }

        public List<Item> attributes = new List<Item>();
    }
}
