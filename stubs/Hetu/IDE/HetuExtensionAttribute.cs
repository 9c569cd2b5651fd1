// Stand-in for the block IDE's Hetu.IDE.HetuExtensionAttribute (the block IDE is not here): names
// the extension a class belongs to.
using System;

namespace Hetu.IDE
{
    /// <summary>Puts a class into the IDE extension named <see cref="ExtensionName"/>.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class HetuExtensionAttribute : Attribute
    {
        public HetuExtensionAttribute(string extensionName, bool addDefault = true)
        {
            ExtensionName = extensionName;
            AddDefault = addDefault;
        }

        /// <summary>The extension's name.</summary>
        public string ExtensionName { get; }

        /// <summary>Whether the extension is on in new projects.</summary>
        public bool AddDefault { get; }
    }
}
