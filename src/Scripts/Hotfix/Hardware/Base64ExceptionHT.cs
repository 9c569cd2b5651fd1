/*
 * Wraps Python source in a try/except so that an exception raised on the board is printed into a
 * buffer and handed to a helper module, which prints it as Base64 text for the host to read.
 * AddBase64Exception builds the wrapped script. ExceptionBase64HtFile supplies that helper module,
 * exception_base64_ht, which the wrapper imports, so the helper must be on the board for wrapped
 * code to run. The helper's source is encoded on first use and cached in static fields.
 */
using System.Text;
using Scripts.Application;

namespace Scripts.Hotfix.Hardware
{
    /// <summary>
    /// 通过给python代码增加前后缀，在python代码异常发生时，返回给集控发生的异常，用来辅助确定python代码报错位置。由于现在的python ide不好addHintDocPath添加行数补偿，先暂时使用文件里的字符串的方式生成目标文件，后面如果可以修复的话，可以生成的时候直接添加文件并增加行数补偿。  
    /// </summary>
    public class Base64ExceptionHT
    {
        // 如果需要修改数量，代码里会有少量的几处也需要调整
        private static readonly string[] Splitflags = new[] { "\r\n", "\n", "\r" };
        /// <summary>
        /// Four spaces put every user line inside the try body, so the whole program is covered by
        /// the except clause.
        /// </summary>
        private static readonly string ConstIndent = "    ";
        private const string Base64ExceptionHeader = "import sys\r\nimport uio\r\nimport exception_base64_ht\r\n\r\n\r\nexception_buf = uio.StringIO()\r\ntry:\r\n";
        private const string Base64ExceptionTail = "except Exception as e:\r\n    sys.print_exception(e, exception_buf)\r\n    exception_str = exception_buf.getvalue()\r\n    exception_base64_ht.to_base64_exception(exception_str)\r\n\r\n";
        public static readonly int HeaderLines = 7;

        /// <summary>
        /// 增加闭包，修改行号，增加闭包中的缩进
        /// </summary>
        /// <param name="codes">程序代码</param>
        /// <returns></returns>
        public static string AddBase64Exception(string codes)
        {
            string result = Base64ExceptionHeader;

            // "\r\n" is listed first so a CRLF pair counts as one break, not two. For example
            // "a\nb" gives two lines, and empty input gives one empty line, which becomes an
            // indented blank inside try.
            string[] lines = codes.Split(Splitflags, System.StringSplitOptions.None);
            foreach (string t in lines)
            {
                // Each line, blank ones included, is re-emitted with CRLF endings whatever the
                // input used.
                result += ConstIndent + t + "\r\n";
            }

            // The tail closes the try: it prints the exception trace into exception_buf and passes
            // the text to exception_base64_ht.to_base64_exception.
            result += Base64ExceptionTail;
            return result;
        }

        /// <summary>
        /// The helper prints the marker "Base64ExceptionHT:", then the Base64 text in 60-character
        /// pieces with 50 ms sleeps between them, then "EndException". For example, 130 characters
        /// print as pieces of 60, 60 and 10.
        /// </summary>
        private const string ExceptionBase64HtPython = "from ubinascii import b2a_base64\r\nimport time\r\n\r\n\r\ndef to_base64_exception(msg):\r\n    msgBase64 = b2a_base64(msg).decode().strip()\r\n    print(\"Base64ExceptionHT:\")\r\n    while len(msgBase64) > 60:\r\n        time.sleep_ms(50)\r\n        print(msgBase64[:60])\r\n        msgBase64 = msgBase64[60:]\r\n    time.sleep_ms(50)\r\n    print(msgBase64)\r\n    print(\"EndException\")\r\n\r\n\r\n";
        private static string _exceptionBase64HtBase64String;
        private static byte[] _exceptionBase64HtBytes;

        /// <summary>
        /// 帮助进行一些未知错误的追踪
        /// </summary>
        public static HardwarePythonFileInfo ExceptionBase64HtFile
        {
            get
            {
                // The source constant is non-empty, so the encoding runs only on the first access.
                if (string.IsNullOrEmpty(_exceptionBase64HtBase64String))
                {
                    _exceptionBase64HtBytes = Encoding.UTF8.GetBytes(ExceptionBase64HtPython);
                    _exceptionBase64HtBase64String = System.Convert.ToBase64String(_exceptionBase64HtBytes);
                }

                // A new info object is built on each access. The length passed is the UTF-8 byte
                // count of the source, not the Base64 length.
                return new HardwarePythonFileInfo("exception_base64_ht", "py", _exceptionBase64HtBase64String, _exceptionBase64HtBytes.Length, null, false);
            }
        }
    }
}
