using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>A saved Python project: its files, each with its name and code.</summary>
    public class PythonConfigModel
    {
        public List<PythonConfigFile> files = new List<PythonConfigFile>();
    }

    /// <summary>One file of a saved Python project (<c>code</c> as the draft stores it).</summary>
    public class PythonConfigFile
    {
        public string name;
        public string code;
    }
}
