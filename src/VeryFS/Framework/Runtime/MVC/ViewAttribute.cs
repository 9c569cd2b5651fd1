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

        public ViewAttribute(string name, ViewLayer layer)
            : this(name, (int)layer)
        {
        }

        public ViewAttribute(string name, UILayer layer)
            : this(name, (int)layer)
        {
        }

        public ViewAttribute(string name, VIEW_LAYERS layer)
            : this(name, (int)layer)
        {
        }

        public ViewAttribute(string name, LayerType layer)
            : this(name, (int)layer)
        {
        }

        public ViewAttribute(string name, UIPackageCategory category)
            : this(name, 0)
        {
            Category = category;
        }

        public ViewAttribute(string name, CameraTypes camera)
            : this(name, 0)
        {
            Camera = camera;
        }

        public ViewAttribute(string name, ViewLocation location)
            : this(name, 0)
        {
            Location = location;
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

        /// <summary>The kind of package the view comes from.</summary>
        public UIPackageCategory Category { get; private set; }

        /// <summary>The camera the view is drawn by.</summary>
        public CameraTypes Camera { get; private set; }

        /// <summary>Where the view's name is looked up.</summary>
        public ViewLocation Location { get; private set; }
    }

    /// <summary>The layers views are put on, bottom first.</summary>
    public enum ViewLayer
    {
        Base = 0,
        Window = 1,
        PythonIDE = 2,
        PopupLayer = 3,
    }

    /// <summary>The layers of the app's views, bottom first.</summary>
    public enum UILayer
    {
        BG = 0,
        WINDOW = 1,
        PopupCritical = 2,
    }

    /// <summary>The layers of the home page and its popups.</summary>
    public enum VIEW_LAYERS
    {
        HOMEPAGE = 0,
        POPUPS = 1,
    }

    /// <summary>The layers of the home page's screens.</summary>
    public enum LayerType
    {
        HomeBase = 0,
    }

    /// <summary>The kinds of UI packages.</summary>
    public enum UIPackageCategory
    {
        Default = 0,
        Universal = 1,
    }

    /// <summary>The cameras views are drawn by.</summary>
    public enum CameraTypes
    {
        UI = 0,
        Stage = 1,
    }

    /// <summary>How a view's name is found: as a name or as a path.</summary>
    public enum ViewLocation
    {
        Name = 0,
        Path = 1,
    }
}
