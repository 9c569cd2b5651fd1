// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.Painter.UIControl (the engine is not
// here): a painter control made from a package component, which tells listeners of value changes.
using System;
using FairyGUI;

namespace VeryFS.Creation.Editor.Painter
{
    /// <summary>A painter control: its display object and the listeners of its value.</summary>
    public class UIControl
    {
        private Action<UIControl> mValueChanged;

        /// <summary>Makes the control from the component <paramref name="componentName"/> of <paramref name="packageName"/>.</summary>
        public UIControl(string packageName, string componentName)
        {
            Object = UIPackage.CreateObject(packageName, componentName);
        }

        /// <summary>The control's display object (null when the package has no such component).</summary>
        public GObject Object { get; }

        /// <summary>Calls <paramref name="handler"/> each time the value changes.</summary>
        public void RegisterValueChanged(Action<UIControl> handler)
        {
            mValueChanged += handler;
        }
    }
}
