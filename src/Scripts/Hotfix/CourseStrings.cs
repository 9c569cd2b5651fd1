using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    /// <summary>The course screens' texts, by number, from the language tables (key "CourseStrings_{id}").</summary>
    public static class CourseStrings
    {
        public static string GetString(int id)
        {
            return (string)I18NEx.Str("CourseStrings_" + id);
        }
    }
}
