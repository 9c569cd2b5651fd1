namespace Scripts.Hotfix
{
    /// <summary>
    /// Event names the C++ screen sends or gets from its page, under this name; where HotEvents
    /// holds the name the constant is the same string, the rest are their own names as strings.
    /// </summary>
    public static class ConstEvents
    {
        public const string EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE = HotEvents.EVT_PYTHON_SET_FILESYSTEM_TREE_VISIBLE;

        /// <summary>The page started playing the project.</summary>
        public const string EVT_PYTHON_PLAY_SRC = "EVT_PYTHON_PLAY_SRC";
    }
}
