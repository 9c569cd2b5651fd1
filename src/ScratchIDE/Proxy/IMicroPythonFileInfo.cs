namespace ScratchIDE.Proxy
{
    /// <summary>
    /// One file to copy onto a MicroPython board: its name, extension, content as base64 and the
    /// length of the decoded content.
    /// </summary>
    public interface IMicroPythonFileInfo
    {
        string Name { get; }
        string Extension { get; }
        string Base64Content { get; }
        int Length { get; }
        /// <summary>Folder on the board, or null for the root.</summary>
        string Directory { get; }
        bool IsEncrypted { get; }
    }
}
