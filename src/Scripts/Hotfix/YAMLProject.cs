using System;
using System.IO;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The learner's project as saved in a draft: a folder with a YAML project file
    /// (CppConstDefine.FileName) beside the project's files. Holds the project loaded last.
    /// </summary>
    public static class YAMLProject
    {
        /// <summary>The folder of the project loaded last, or null.</summary>
        public static string ProjectDir { get; private set; }

        /// <summary>The folder the loaded project's files are taken from (its own folder unless loaded from another path).</summary>
        public static string FilesDir { get; private set; }

        /// <summary>The text of the loaded project's YAML file, or null.</summary>
        public static string ProjectText { get; private set; }

        /// <summary>Whether a project file is at <paramref name="filePath"/>.</summary>
        public static bool isProjExist(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) && File.Exists(filePath);
        }

        /// <summary>Loads the project in <paramref name="projectDir"/>; its files are its own folder's.</summary>
        public static void Load(string projectDir)
        {
            LoadFrom(projectDir, projectDir);
        }

        /// <summary>
        /// Loads the project file in <paramref name="projectDir"/> while its files are taken from
        /// <paramref name="filesDir"/> (a question package the draft was made on).
        /// </summary>
        public static async FSTask LoadProjectInDiffPath(string projectDir, string filesDir)
        {
            string filePath = Path.Combine(projectDir ?? string.Empty, CppConstDefine.FileName);
            string text = File.Exists(filePath) ? await File.ReadAllTextAsync(filePath) : null;
            ProjectDir = projectDir;
            FilesDir = filesDir;
            ProjectText = text;
        }

        private static void LoadFrom(string projectDir, string filesDir)
        {
            string filePath = Path.Combine(projectDir ?? string.Empty, CppConstDefine.FileName);
            ProjectDir = projectDir;
            FilesDir = filesDir;
            ProjectText = File.Exists(filePath) ? File.ReadAllText(filePath) : null;
        }
    }
}
