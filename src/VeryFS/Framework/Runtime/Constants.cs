namespace VeryFS.Framework.Runtime
{
    /// <summary>Folder names that the framework and the app share.</summary>
    public static class Constants
    {
        /// <summary>
        /// The folder, under the persistent-data folder, that downloaded assets lie in: the
        /// persistent-data folder itself, where <see cref="ResourceModule.GetResourceFullPath"/>
        /// looks first.
        /// </summary>
        public const string AssetRootDirectory = "";
    }
}
