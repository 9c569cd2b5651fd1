// Stand-in for the 3D creation engine's VeryFS.Creation.Editor.Painter.UIColorPicker (the engine is
// not here): a colour picker popup holding one colour.
using UnityEngine;

namespace VeryFS.Creation.Editor.Painter
{
    /// <summary>A colour picker: <see cref="SetColor"/> seeds it quietly; <see cref="PickColor"/> is the user's choice.</summary>
    public class UIColorPicker : UIControl
    {
        public UIColorPicker(string packageName, string componentName)
            : base(packageName, componentName)
        {
        }

        /// <summary>The colour shown.</summary>
        public Color Color { get; private set; } = Color.white;

        /// <summary>Shows <paramref name="color"/> without telling the listeners.</summary>
        public void SetColor(Color color)
        {
            Color = color;
        }
    }
}
