// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.StringOptionsAttribute (the engine is not here):
// the fixed options of a text property.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>The fixed options (text keys) of a text property.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringOptionsAttribute : Attribute
    {
        public readonly string[] options;

        public StringOptionsAttribute(params string[] options)
        {
            this.options = options ?? Array.Empty<string>();
        }
    }
}
