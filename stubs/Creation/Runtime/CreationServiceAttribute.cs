// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.CreationServiceAttribute (the
// engine is not here): marks an object type as a named service of the project.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A creation object that is a service of the project, known by <see cref="name"/>.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CreationServiceAttribute : CreationObjectAttribute
    {
        public readonly string name;

        public CreationServiceAttribute(string name, bool isContainer = false, bool hideInEditor = false)
            : base(isContainer, hideInEditor)
        {
            this.name = name;
        }
    }
}
