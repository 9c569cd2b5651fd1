using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class CPPNewCommonInfo
    {
        private static readonly string[] OJTypeReportNames = { "none", "local", "cloud", "jsEngine" };

        /// <summary>Handles the output lines of a test run.</summary>
        public CppCodeTestRunOutputDeal cppCodeTestRunOutputDeal = new CppCodeTestRunOutputDeal();

        /// <summary>Which OJ interface judges the code (0 none, 1 local, 2 cloud, 3 JS engine: the natural order; the server's numbers are not known).</summary>
        public int OJAPIType;

        /// <summary>How the code is cut into lines for the analysis (0: CRLF, CR or LF; other: LF only).</summary>
        public int OJAnalysisMode;

        /// <summary>The line feed of code sent to the parser (0: LF; other: CRLF).</summary>
        public int lineFeedMode;

        /// <summary>A readable name of the OJ interface type <paramref name="apiType"/> for reports.</summary>
        public string GetOJTypeReport(int apiType)
        {
            if (apiType >= 0 && apiType < OJTypeReportNames.Length)
            {
                return $"{apiType}({OJTypeReportNames[apiType]})";
            }
            return apiType.ToString();
        }

        /// <summary>
        /// The translated explanation as it is shown: an empty or blank translation shows nothing.
        /// </summary>
        public string BlockParseTranslateResultWithSB3(string translated, bool isRun)
        {
            if (string.IsNullOrWhiteSpace(translated))
            {
                return string.Empty;
            }
            return translated;
        }

        /// <summary>
        /// The unit of line <paramref name="lineIndex"/> of the student's code (lines cut on CRLF,
        /// CR or LF): the unit id is the line's index and its type 1 for a code line; a blank line,
        /// a line with only a "//" comment or an index outside the code has unit id -1 (type 0).
        /// </summary>
        public (int unitId, int unitType) GetUnitIdAndUnitType(int lineIndex)
        {
            string[] lines = (currentStudentCode ?? string.Empty).GetLines(0);
            if (lineIndex < 0 || lineIndex >= lines.Length)
            {
                return (-1, 0);
            }
            string line = lines[lineIndex].Trim();
            if (line.Length == 0 || line.StartsWith("//", StringComparison.Ordinal))
            {
                return (-1, 0);
            }
            return (lineIndex, 1);
        }

        /// <summary>
        /// Reads a local parse result: "code" (0 when all is well), "type" (a
        /// <see cref="CppCodeMessageType"/> by name or number; Normal when absent), "message" and
        /// "output" (an array; empty when absent).
        /// </summary>
        public (int code, CppCodeMessageType type, string errorMessage, JsonData outputMessages) ParseOJResults(JsonData ojData)
        {
            JsonData output = new JsonData();
            output.SetJsonType(JsonType.Array);
            if (ojData == null || !ojData.IsObject)
            {
                return (0, CppCodeMessageType.Normal, string.Empty, output);
            }
            int code = ojData.ReadInt("code");
            CppCodeMessageType type = CppCodeMessageType.Normal;
            if (ojData.ContainsKey("type") && ojData["type"] != null)
            {
                JsonData typeData = ojData["type"];
                if (typeData.IsInt)
                {
                    type = (CppCodeMessageType)(int)typeData;
                }
                else
                {
                    CppCodeMessageType parsed;
                    if (Enum.TryParse(typeData.ToString(), true, out parsed))
                    {
                        type = parsed;
                    }
                }
            }
            string message = ojData.ReadString("message", string.Empty);
            if (ojData.ContainsKey("output") && ojData["output"] != null && ojData["output"].IsArray)
            {
                output = ojData["output"];
            }
            return (code, type, message, output);
        }
    }
}
