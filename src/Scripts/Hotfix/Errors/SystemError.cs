using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Filters what means nothing to the learner out of an interpreter's error text: each rule's
    /// pattern is replaced by its tip, errorListEx first and then errorList, each rule seeing the
    /// text as the rules before it left it.
    /// </summary>
    public static class SystemError
    {
        /// <summary>
        /// Where the interpreter ran the code: the file the IDE wrote it to is no business of the
        /// learner's. For example, <c>File "/tmp/run/main.py", line 3</c> becomes <c>line 3</c>.
        /// </summary>
        public static List<ErrorRegex> errorListEx = new List<ErrorRegex>
        {
            new ErrorRegex("File \"[^\"]*\", (line \\d+)", "$1"),
            new ErrorRegex(", in <module>", ""),
        };

        //使用列表保证顺序
        public static List<ErrorRegex> errorList = new List<ErrorRegex>
        {
            new ErrorRegex("Traceback \\(most recent call last\\):\\s*", ""),
        };
    }
}
