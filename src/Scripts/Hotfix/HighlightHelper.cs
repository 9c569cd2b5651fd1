using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Keeps, per question, the largest number of code lines the student has saved, for the
    /// highlights of the study report.
    /// </summary>
    public static class HighlightHelper
    {
        private static readonly Dictionary<string, int> CodeMaxLines = new Dictionary<string, int>();

        private static string Key(int courseId, int chapterId, int questionId)
        {
            return courseId + "_" + chapterId + "_" + questionId;
        }

        /// <summary>Records <paramref name="lineCount"/> when it is more than the one kept.</summary>
        public static void UpdateCodeMaxLine(int courseId, int chapterId, int questionId, int lineCount)
        {
            string key = Key(courseId, chapterId, questionId);
            if (!CodeMaxLines.TryGetValue(key, out int kept) || lineCount > kept)
                CodeMaxLines[key] = lineCount;
        }
    }
}
