namespace VeryFS.Utilities.Misc.IO
{
    /// <summary>Paths of the app's own data.</summary>
    public static class Path
    {
        /// <summary>The folder of the signed-in user's data, under the engine's persistent data
        /// path.</summary>
        public static string UserPersistentDataPath
        {
            get { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "user"); }
        }

        /// <summary>The path with its extension replaced (see System.IO.Path.ChangeExtension).</summary>
        public static string ChangeExtension(string path, string extension)
        {
            return System.IO.Path.ChangeExtension(path, extension);
        }
    }
}
