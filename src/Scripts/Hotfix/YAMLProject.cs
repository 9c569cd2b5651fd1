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

        /// <summary>Loads the project in <paramref name="projectDir"/>; its files are its own folder's.</summary>
        public static void Load(string projectDir)
        {
            LoadFrom(projectDir, projectDir);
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
