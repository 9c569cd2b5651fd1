// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.SimpleProperty (the engine is not
// here): a loosely typed property, such as a scene's custom variables.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property whose value is a <see cref="SimpleValue"/>.</summary>
    public class SimpleProperty : Property
    {
        public SimpleProperty(string name, object value = null)
            : base(name)
        {
            Value = new SimpleValue(value);
        }

        /// <summary>The value; set it and call MarkModified to publish the change.</summary>
        public SimpleValue Value { get; }

        public override object RawValue => Value.Raw;

        public override void SetRawValue(object value)
        {
            Value.Assign(value);
        }
    }
}
