// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ObjectProperty (the engine is not
// here): a property that refers to another object of the project.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property referring to another object (saved as its id).</summary>
    public class ObjectProperty : Property<Object>
    {
        public ObjectProperty(string name, Object defaultValue = null)
            : base(name, defaultValue)
        {
        }

        protected override bool TryConvert(object value, out Object result)
        {
            result = value is string id && owner?.Manager != null ? owner.Manager.Find(id) : null;
            return result != null;
        }
    }
}
