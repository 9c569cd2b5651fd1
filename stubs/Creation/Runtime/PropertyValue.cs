// Stand-in for the 3D creation engine's typed property value (the engine is not here).
using System;
using System.Collections.Generic;

namespace VeryFS.Creation.Runtime
{
    /// <summary>The value of a typed property; assigning tells the property.</summary>
    public class PropertyValue<T>
    {
        private T mValue;
        private readonly Action mChanged;

        public PropertyValue(T value, Action changed)
        {
            mValue = value;
            mChanged = changed;
        }

        /// <summary>The held value.</summary>
        public T Value => mValue;

        /// <summary>Sets the value; the owner is told when it changes.</summary>
        public void Assign(T value)
        {
            if (EqualityComparer<T>.Default.Equals(mValue, value))
            {
                return;
            }
            mValue = value;
            mChanged?.Invoke();
        }

        public static implicit operator T(PropertyValue<T> value)
        {
            return value == null ? default : value.mValue;
        }

        public override string ToString()
        {
            return mValue?.ToString() ?? string.Empty;
        }
    }
}
