using System;
using System.Collections.Generic;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 错误提示信息类
    /// </summary>
    public partial class CPPNewErrorInfo : CodeCommonErrorInfo
    {
        public int timeused;
        public string memoryused;
        public string submissionid;
        public string userOut;
        // What the error-explain and error-translate requests send: the code kind (only kind 1
        // is sent for translation), the user's source, the question and the editor block the
        // error is in.
        public int CodeType;
        public string Info_SourceContent;
        public string QuestionId;
        public string BlockID;
        /// <summary>The error text as the regex check reported it.</summary>
        public string ErrorContent;
        /// <summary>The rich-text tag that opens an error's colour in the terminal (closed by &lt;/color&gt;).</summary>
        public string ErrorColor = "<color=#ff0000>";
        public CPPParseStatus CPPParseStatus;
        public CppNewOjSample[] samplesAll;// All
        public CppNewResultCases[] resultCases; // 提交判题服务返回的结果

        private CppNewResultCases[][] _resultCaseGroupArray;// 分组之前resultCases转换之后的数组
        /// <summary>
        /// Built on first read from resultCases and then cached; if resultCases changes later, set
        /// this property to null so the groups are built again.
        /// </summary>
        public CppNewResultCases[][] resultCaseGroup
        {
            get
            {
                if (_resultCaseGroupArray == null)
                {
                    _resultCaseGroupArray = GetGroupedCases();
                }
                return _resultCaseGroupArray;
            }
            set => _resultCaseGroupArray = value;
        }

        private CppNewResultCases[][] GetGroupedCases()
        {
            // Null input gives null and an empty array gives zero groups, so callers must handle
            // both cases.
            if (resultCases == null) return null;
            if (resultCases.Length == 0) return new CppNewResultCases[0][];

            // 有序字典，key为分组号，value为List<Result>列表
            SortedDictionary<int, List<CppNewResultCases>> dict = new SortedDictionary<int, List<CppNewResultCases>>();
            foreach (CppNewResultCases resultCase in resultCases)
            {
                List<CppNewResultCases> group; // 分组中的所有CppNew
                if (!dict.TryGetValue(resultCase.groupNum, out group))
                {
                    // 新的一组
                    group = new List<CppNewResultCases>();
                    dict.Add(resultCase.groupNum, group);
                }
                group.Add(resultCase);
            }

            CppNewResultCases[][] resultCaseGroup = new CppNewResultCases[dict.Count][];
            int index = 0;
            foreach (var pair in dict)
            {
                List<CppNewResultCases> group = pair.Value;
                CppNewResultCases[] groupCases = new CppNewResultCases[group.Count];
                group.CopyTo(groupCases);
                resultCaseGroup[index++] = groupCases;
            }

            return resultCaseGroup;
        }

        public bool isRun = false;
        /// <summary>Where the parsed error sits: its line, column and highlighted length.</summary>
        public int LineNumber;
        public int ParsedColumnNumber;
        public int HighlightLength;
        public bool isOJJsRunMode;
        public string jsEngineErrorInfo = "";
        public bool isJsToOj = false;
        public bool isTranslateIng = false;
        public bool IsScrollToTop = true;

        public TerminalRunState terminalRunState;
        public OJParserErrorResult ojParserErrorResult;
        public string[] errorTrnaslateInfo; //异常信息解析
        public AITranslateState AITranslateState;//Web版本使用
        public CppNewErrorExplainInfo cppNewErrorExplainInfo;
        public string[] errorTranslateComplate;//一键定位的时候使用
        /// <summary>
        /// 打印内容
        /// </summary>
        public string[] printContents;

    }
}
