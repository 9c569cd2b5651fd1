using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>
    /// File work of a fresh IDE project: clearing the creation cache and replacing it with a copy
    /// of the question package, and whether the learner asked to drop the last commit.
    /// </summary>
    public static class NewProjectHelp
    {
        /// <summary>Set when the learner asked to start again from the question package.</summary>
        public static bool ResetLastCommit;

        /// <summary>Whether the learner asked to start again from the question package.</summary>
        public static bool IsResetLastCommit()
        {
            return ResetLastCommit;
        }

        /// <summary>Deletes the project directory <paramref name="dir"/> with all it holds (nothing if missing).</summary>
        public static void DeleteYAMLDir(string dir)
        {
            if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Replaces <paramref name="dest"/> with a fresh copy of <paramref name="src"/> (engine
        /// .meta files left out); a missing source leaves an empty destination.
        /// </summary>
        public static void CopyDirectory(string src, string dest)
        {
            DeleteYAMLDir(dest);
            Directory.CreateDirectory(dest);
            if (string.IsNullOrEmpty(src) || !Directory.Exists(src))
            {
                return;
            }
            foreach (string dirPath in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.Combine(dest, Path.GetRelativePath(src, dirPath)));
            }
            foreach (string file in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                if (file.EndsWith(".meta"))
                {
                    continue;
                }
                File.Copy(file, Path.Combine(dest, Path.GetRelativePath(src, file)), true);
            }
        }
    }
}
