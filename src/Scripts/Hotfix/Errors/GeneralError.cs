using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Mistakes that show in the learner's code itself, whatever the language: the IDEs test the
    /// code against each pattern in list order and show the tip of the first that matches. They
    /// catch full-width (Chinese input) punctuation, which no compiler or interpreter accepts.
    /// </summary>
    public static class GeneralError
    {
        //使用列表保证顺序
        public static List<ErrorRegex> errorList = new List<ErrorRegex>
        {
            new ErrorRegex("[（）]", "代码中有中文括号，请改成英文括号 ( )"),
            new ErrorRegex("[：]", "代码中有中文冒号，请改成英文冒号 :"),
            new ErrorRegex("[，]", "代码中有中文逗号，请改成英文逗号 ,"),
            new ErrorRegex("[；]", "代码中有中文分号，请改成英文分号 ;"),
            new ErrorRegex("[“”‘’]", "代码中有中文引号，请改成英文引号 \" 或 '"),
            new ErrorRegex("[【】]", "代码中有中文方括号，请改成英文方括号 [ ]"),
        };
    }
}
