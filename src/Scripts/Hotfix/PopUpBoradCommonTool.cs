using System;

namespace Scripts.Hotfix
{
    /// <summary>Helpers shared by the hardware-board popups and IDEs.</summary>
    public static class PopUpBoradCommonTool
    {
        /// <summary>
        /// The error message in a board's output: the last non-empty line (where a Python
        /// traceback puts "XxxError: ..."), trimmed; empty when there is none.
        /// </summary>
        public static string GetBoardErrorMessage(string output)
        {
            if (string.IsNullOrEmpty(output))
            {
                return string.Empty;
            }

            var lines = output.Replace("\r", string.Empty).Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                var line = lines[i].Trim();
                if (line.Length > 0)
                {
                    return line;
                }
            }
            return string.Empty;
        }
    }
}
