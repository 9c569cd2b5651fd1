using VeryFS.Framework.Runtime;

namespace VeryFS.Framework.App
{
    public static partial class AppModule
    {
        /// <summary>
        /// Called once a scene's prefabs are loaded: the loaders taken while loading that nobody
        /// holds any more are freed now (see <see cref="AbstractResourceLoader.ReleaseNow"/>).
        /// </summary>
        public static void PopPrefabLoaderStacks()
        {
            AbstractResourceLoader.ReleaseNow();
        }
    }
}
