// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.CreationServiceExtensionAttribute
// (the engine is not here): marks a service type that an extension adds.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>Marks a service type added by an extension, known by <see cref="name"/>.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class CreationServiceExtensionAttribute : CreationObjectExtensionAttribute
    {
        public readonly string name;

        public CreationServiceExtensionAttribute(string name, bool isContainer = false, bool hideInEditor = false)
            : base(isContainer, hideInEditor)
        {
            this.name = name;
        }
    }
}
