namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// The app's asset bundles: the checklist of every bundle the app has (<see cref="Manifest"/>;
    /// empty until downloaded checklists are merged into it) and checklists read from the bundles
    /// folder.
    /// </summary>
    public static class ABLoader
    {
        /// <summary>The checklist of the app's bundles (empty until downloaded checklists are merged into it).</summary>
        public static ResourceManifest Manifest { get; set; } = new ResourceManifest();

        /// <summary>
        /// Reads the checklist <paramref name="relativePath"/> under the bundles folder (the
        /// downloaded copy first, then the shipped one); null if there is none.
        /// </summary>
        public static ResourceManifest LoadManifest(string relativePath, bool persistentFirst = true)
        {
            string path;
            if (ResourceModule.GetResourceFullPath(ResourceModule.BundlesPathRelative + relativePath, false, out path) == ResourceModule.ResourceLocation.None)
            {
                return null;
            }
            return new ResourceManifest(ResourceModule.ReadAllBytes(path));
        }
    }
}
