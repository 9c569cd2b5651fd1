namespace Scripts.Hotfix
{
    /// <summary>What a new script of the IDE's coding language starts with.</summary>
    public static class AutoAdaptLanguage
    {
        /// <summary>
        /// The text a fresh script starts with: set by whoever knows the course's template
        /// (empty until then).
        /// </summary>
        public static string ScriptContent { get; set; } = string.Empty;

        /// <summary>The text of a fresh script (see <see cref="ScriptContent"/>).</summary>
        public static string GetScriptContent()
        {
            return ScriptContent ?? string.Empty;
        }
    }
}
