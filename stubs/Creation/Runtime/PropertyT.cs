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

        public override void SetRawValue(object value)
        {
            if (value is T t)
            {
                Value.Assign(t);
            }
            else if (value != null && value is IConvertible)
            {
                Value.Assign((T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
