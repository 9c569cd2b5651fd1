using ScratchIDE.Proxy;

namespace Scripts.Application
{
    /// <summary>A Python file to copy onto the board, given as base64 text.</summary>
    public class HardwarePythonFileInfo : IMicroPythonFileInfo
    {
        public string Name { get; }
        public string Extension { get; }
        public string Base64Content { get; }
        public int Length { get; }
        public string Directory { get; }
        public bool IsEncrypted { get; }

        /// <summary>
        /// A null or empty extension keeps the name as it is (module files already carry theirs).
        /// </summary>
        public HardwarePythonFileInfo(string name, string extension, string base64Content, int length,
            string directory = null, bool isEncrypted = false)
        {
            Name = name;
            Extension = extension;
            Base64Content = base64Content;
            Length = length;
            Directory = directory;
            IsEncrypted = isEncrypted;
        }

        /// <summary>The file name on the board, e.g. "main.py".</summary>
        public string FileName => string.IsNullOrEmpty(Extension) ? Name : Name + "." + Extension;

        public override string ToString()
        {
            return FileName + " (" + Length + " bytes)";
        }
    }
}
