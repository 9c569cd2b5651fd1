using FairyGUI;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A view object: the FairyGUI component made for a view name ("Resource.Package"). Plain
    /// views are full-screen components on <see cref="GRoot"/>; popups are <see cref="UIPopup"/>s.
    /// </summary>
    public class UIObject
    {
        public UIObject(string viewName, GComponent component)
        {
            ViewName = viewName;
            Component = component;
            isInSubWindowMode = UIModule.IsSubWindowMode;
        }

        /// <summary>Whether the object was made while the two-window mode was on.</summary>
        public bool isInSubWindowMode;

        /// <summary>The component the view is placed in (its component's anchor parent; null if none was set).</summary>
        public GComponent AnchorParent
        {
            get { return Component != null ? Component.anchorParent : null; }
        }

        /// <summary>The view name, "Resource.Package".</summary>
        public string ViewName { get; }

        /// <summary>The component name (the Resource part of the view name).</summary>
        public string Name
        {
            get
            {
                int dot = ViewName.LastIndexOf('.');
                return dot < 0 ? ViewName : ViewName.Substring(0, dot);
            }
        }

        /// <summary>The package name (the Package part of the view name).</summary>
        public string PackageName
        {
            get
            {
                int dot = ViewName.LastIndexOf('.');
                return dot < 0 ? string.Empty : ViewName.Substring(dot + 1);
            }
        }

        /// <summary>The view's root component (for a popup, its <see cref="PopupWindow"/>).</summary>
        public GComponent Component { get; }

        /// <summary>Whether the component is on the stage.</summary>
        public virtual bool IsShowing
        {
            get { return Component != null && Component.parent != null; }
        }

        /// <summary>Puts the component on the stage, full-screen.</summary>
        public virtual void Show(bool modal)
        {
            if (Component.parent == null)
            {
                GRoot.inst.AddChild(Component);
            }
            else
            {
                Component.parent.SetChildIndex(Component, Component.parent.numChildren - 1);
            }
            Component.MakeFullScreen();
            Component.visible = true;
        }

        /// <summary>Takes the component off the stage.</summary>
        public virtual void Hide()
        {
            Component.RemoveFromParent();
        }

        /// <summary>Takes the component off the stage and frees it.</summary>
        public virtual void Dispose()
        {
            Component.Dispose();
        }
    }
}
