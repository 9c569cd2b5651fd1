namespace Scripts.Hotfix
{
    /// <summary>Where the C++ IDE's grammar-judgement files lie.</summary>
    public static class CppCodeDefine
    {
        /// <summary>The folder of the grammar-judgement files of an IDE version (a trailing slash).</summary>
        public static string GetCppGrammarJudgementUrl(string version)
        {
            string folder = string.IsNullOrEmpty(version) ? "default" : version;
            return CommonWebIdeUtil.LastServerPath + "/cpp/grammar/" + folder + "/";
        }

        /// <summary>The grammar-judgement file for a user type (student, teacher, ...).</summary>
        public static string GetCppFileName(string userType)
        {
            string type = string.IsNullOrEmpty(userType) ? "student" : userType.ToLowerInvariant();
            return "grammar_" + type + ".json";
        }
    }
}
