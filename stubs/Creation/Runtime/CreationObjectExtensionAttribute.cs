// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.CreationObjectExtensionAttribute
// (the engine is not here): marks an object type that an extension adds.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Marks a creation object type added by an extension.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CreationObjectExtensionAttribute : Attribute
    {
        public readonly bool isContainer;
        public readonly bool hideInEditor;

        public CreationObjectExtensionAttribute(bool isContainer = false, bool hideInEditor = false)
        {
            this.isContainer = isContainer;
            this.hideInEditor = hideInEditor;
        }
    }
}
