// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.CreationObjectAttribute (the
// engine is not here): how an object type shows in the editor.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Says whether objects of a type hold children and whether the editor hides them.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CreationObjectAttribute : Attribute
    {
        public readonly bool isContainer;
        public readonly bool hideInEditor;

        public CreationObjectAttribute(bool isContainer = false, bool hideInEditor = false)
        {
            this.isContainer = isContainer;
            this.hideInEditor = hideInEditor;
        }
    }
}
