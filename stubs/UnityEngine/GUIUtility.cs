// Stand-in for Unity's UnityEngine.GUIUtility (the engine is not here): the system clipboard is kept
// in memory for this process.
namespace UnityEngine
{
    /// <summary>GUI helpers; holds the clipboard.</summary>
    public static class GUIUtility
    {
        private static string clipboard = string.Empty;

        public static string systemCopyBuffer
        {
            get { return clipboard; }
            set { clipboard = value ?? string.Empty; }
        }
    }
}
