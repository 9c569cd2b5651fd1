// Stand-in for Unity's UnityEngine.TooltipAttribute (the engine is not here): a field's help text
// for the editor's inspector.
using System;

namespace UnityEngine
{
    /// <summary>The help text shown for a field in the inspector.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TooltipAttribute : Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}
