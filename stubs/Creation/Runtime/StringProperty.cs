// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.StringProperty (the engine is not
// here): a property holding a string.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a string.</summary>
    public class StringProperty : Property<string>
    {
        public StringProperty(string name, string defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
