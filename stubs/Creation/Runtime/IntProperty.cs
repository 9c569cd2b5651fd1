// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.IntProperty (the engine is not
// here): a property holding a int.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A property holding a int.</summary>
    public class IntProperty : Property<int>
    {
        public IntProperty(string name, int defaultValue)
            : base(name, defaultValue)
        {
        }
    }
}
