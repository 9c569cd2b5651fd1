// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Property (the engine is not here):
// a named, editable value of an object.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A named value of an object, shown in the property panel.</summary>
    public abstract class Property
    {
        /// <summary>The object the property belongs to (set when registered).</summary>
        public Object owner;

        /// <summary>The panel group (set when registered).</summary>
        public PropertyGroup group;

        protected Property(string name)
        {
            Name = name;
        }

        /// <summary>The property's name.</summary>
        public string Name { get; }

        /// <summary>Whether the value was changed since the project was loaded or saved.</summary>
        public bool IsModified { get; private set; }

        /// <summary>The kind of value held.</summary>
        public virtual ValueType Type => ValueType.Other;

        /// <summary>The value as a plain object.</summary>
        public abstract object RawValue { get; }

        /// <summary>Sets the value from a plain object (as read from a saved project).</summary>
        public abstract void SetRawValue(object value);

        /// <summary>Marks the value changed and tells the owner.</summary>
        public void MarkModified()
        {
            IsModified = true;
            owner?.NotifyPropertyChanged(this);
        }
    }
}
