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
        public ViewAttribute()
        {
        }

        public ViewAttribute(string name, int layer = 0, bool isMulti = false)
        {
            Name = name;
            Layer = layer;
            IsMulti = isMulti;
        }

        public ViewAttribute(string name, ViewType viewType)
            : this(name, (int)viewType)
        {
            this.viewType = viewType;
        }

        /// <summary>The view name, "Resource.Package".</summary>
        public string Name { get; private set; }

        /// <summary>The view name, as a named argument.</summary>
        public string url
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>The layer the view asks for (0: the default layer).</summary>
        public int Layer { get; private set; }

        /// <summary>The kind of view the mediator was written for.</summary>
        public ViewType viewType { get; set; }

        /// <summary>Whether several of the view may be open at once.</summary>
        public bool IsMulti { get; private set; }

        /// <summary>The group the view belongs to (0: none).</summary>
        public int Group { get; set; }

        /// <summary>The view's place in the view stack (0: on top).</summary>
        public int ViewStackOrder { get; set; }
    }
}
