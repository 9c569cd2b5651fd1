using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The C++ editor of the little-code lessons: its code pages and block XML. Running code
    /// needs the C++ runtime, which is not here: running gives the code back unchanged.
    /// </summary>
    public class LittleCPlusEditor
    {
        private readonly Dictionary<int, string> _textPages = new Dictionary<int, string>();

        /// <summary>The one editor.</summary>
        public static LittleCPlusEditor Inst { get; } = new LittleCPlusEditor();

        /// <summary>The blocks of the editor as JSON (empty when it holds none).</summary>
        public string GetXmlToJson { get; set; } = string.Empty;

        /// <summary>Runs <paramref name="code"/> and gives what is kept as the answer (the code).</summary>
        public string ButtonRunClick_2(string code)
        {
            return code;
        }

        /// <summary>The text of the code page <paramref name="page"/> (empty when unset).</summary>
        public string GetTextCodeContent(int page)
        {
            return _textPages.TryGetValue(page, out var text) ? text : string.Empty;
        }
    }
}
