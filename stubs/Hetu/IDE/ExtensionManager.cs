// Stand-in for the block IDE's Hetu.IDE.ExtensionManager (the block IDE is not here): the registry
// of IDE extensions.
using System;
using System.Collections.Generic;

namespace Hetu.IDE
{
    /// <summary>
    /// The IDE extensions by name. Classes join an extension through their
    /// <see cref="HetuExtensionAttribute"/>; loading reads what they add.
    /// </summary>
    public static class ExtensionManager
    {
        private static readonly List<HetuExtension> sExtensions = new List<HetuExtension>();

        /// <summary>
        /// Puts <paramref name="type"/> into the extension its attribute names; the extension is
        /// made by <paramref name="factory"/> the first time. A type without the attribute is refused.
        /// </summary>
        public static HetuExtension RegisterExtension(Type type, Func<HetuExtensionAttribute, HetuExtension> factory)
        {
            var attributes = type.GetCustomAttributes(typeof(HetuExtensionAttribute), false);
            if (attributes.Length == 0)
            {
                IDELog.Warning("[ExtensionManager]{0} has no HetuExtension attribute", type.FullName);
                return null;
            }
            var attribute = (HetuExtensionAttribute)attributes[0];
            var extension = sExtensions.Find(e => e.Name == attribute.ExtensionName);
            if (extension == null)
            {
                extension = factory != null ? factory(attribute) : new HetuExtension(attribute.ExtensionName, attribute.AddDefault);
                sExtensions.Add(extension);
            }
            extension.AddType(type);
            return extension;
        }

        /// <summary>The registered extensions.</summary>
        public static IReadOnlyList<HetuExtension> GetHetuExtensions()
        {
            return sExtensions;
        }

        /// <summary>Loads every registered extension not loaded yet and registers its blocks with the IDE's block service.</summary>
        public static void LoadExtension()
        {
            foreach (var extension in sExtensions)
            {
                extension.Load();
                if (Initialization.BlockService != null)
                {
                    extension.RegisterBlocks(Initialization.BlockService);
                }
            }
        }

        /// <summary>The project helpers of every loaded extension.</summary>
        public static IEnumerable<ProjectHelper> GetProjectHelpers()
        {
            foreach (var extension in sExtensions)
            {
                foreach (var helper in extension.ProjectHelpers)
                {
                    yield return helper;
                }
            }
        }
    }
}
