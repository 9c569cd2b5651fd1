using System;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A resource that could not be loaded. It carries the loader so that the catcher can give
    /// it back (<see cref="AssetLoader.Release"/>).
    /// </summary>
    public class ResourceLoaderException : Exception
    {
        public ResourceLoaderException(string message, AssetLoader loader) : base(message)
        {
            this.loader = loader;
        }

        /// <summary>The loader that failed.</summary>
        public AssetLoader loader { get; }
    }
}
