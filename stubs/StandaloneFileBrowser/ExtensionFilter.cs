// Stand-in for the Standalone File Browser plugin's SFB.ExtensionFilter (the plugin is not here): a
// named list of file extensions for a file dialog.
namespace SFB
{
    /// <summary>A file type filter of a file dialog.</summary>
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }
}
