// Stand-in for the 3D creation engine's typed properties (the engine is not here).
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a value of type T.</summary>
    public class Property<T> : Property
    {
        public Property(string name, T defaultValue)
            : base(name)
        {
            DefaultValue = defaultValue;
            Value = new PropertyValue<T>(defaultValue, MarkModified);
        }

        /// <summary>The value the property starts with.</summary>
        public T DefaultValue { get; }

        /// <summary>The value; Assign changes it.</summary>
        public PropertyValue<T> Value { get; }

        public override object RawValue => Value.Value;

        public override ValueType Type
        {
            get
            {
                var t = typeof(T);
                if (t == typeof(string))
                {
                    return ValueType.String;
                }
                if (t == typeof(int) || t == typeof(long))
                {
                    return ValueType.Int;
                }
                if (t == typeof(float) || t == typeof(double))
                {
                    return ValueType.Float;
                }
                if (t == typeof(bool))
                {
                    return ValueType.Bool;
                }
                if (t == typeof(UnityEngine.Color))
                {
                    return ValueType.Color;
                }
                if (t == typeof(UnityEngine.Vector2) || t == typeof(UnityEngine.Vector3))
                {
                    return ValueType.Vector;
                }
                if (typeof(Object).IsAssignableFrom(t))
                {
                    return ValueType.Link;
                }
                return ValueType.Other;
            }
        }

        public override void SetRawValue(object value)
        {
            if (value is T t)
            {
                Value.Assign(t);
            }
            else if (TryConvert(value, out var converted))
            {
                Value.Assign(converted);
            }
        }

        /// <summary>Turns a saved plain value (number, text, number array) into a T.</summary>
        protected virtual bool TryConvert(object value, out T result)
        {
            if (value != null && value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                result = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            result = default;
            return false;
        }
    }
}
