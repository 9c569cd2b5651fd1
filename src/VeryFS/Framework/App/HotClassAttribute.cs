using System;

namespace VeryFS.Framework.App
{
    /// <summary>
    /// Marks a data class of the hot-update assembly that the app's main assembly reads and
    /// writes (as JSON) by reflection, so its fields must be kept as they are.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    public sealed class HotClassAttribute : Attribute
    {
    }
}
