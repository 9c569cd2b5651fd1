using System;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Turns an error message of the code engine into the form the IDE's error parser reads:
    /// line endings made plain, line numbers moved back by the lines that were put before the
    /// learner's code, and (unless asked) no rich-text colour tags.
    /// </summary>
    public class CodeErrorReporter
    {
        private static readonly Regex LineNumberRegex = new Regex(@"(?<=:)(\d+)(?=:)");
        private static readonly Regex ColorTagRegex = new Regex(@"</?color[^>]*>");

        public string LocalErrorCoding(string engineError, PythonSoftType softType, bool fromEngine, int lineOffset, bool keepColor)
        {
            if (string.IsNullOrEmpty(engineError))
            {
                return string.Empty;
            }
            string text = engineError.Replace("\r\n", "\n").Trim();
            if (!keepColor)
            {
                text = ColorTagRegex.Replace(text, string.Empty);
            }
            if (lineOffset != 0)
            {
                text = LineNumberRegex.Replace(text, m => Math.Max(1, int.Parse(m.Value) - lineOffset).ToString());
            }
            return text;
        }
    }
}
