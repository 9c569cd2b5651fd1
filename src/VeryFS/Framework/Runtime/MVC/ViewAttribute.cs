using System;

namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>
    /// Names the view a mediator belongs to, as "Resource.Package" (e.g. "PopupReading.Morton"):
    /// the component Resource of the FairyGUI package Package. A view opens only if a mediator
    /// factory was registered under this name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ViewAttribute : Attribute
    {
        public ViewAttribute(string name, int layer = 0)
        {
            Name = name;
            Layer = layer;
        }

        /// <summary>The view name, "Resource.Package".</summary>
        public string Name { get; }

        /// <summary>The layer the view asks for (0: the default layer).</summary>
        public int Layer { get; }
    }
}
