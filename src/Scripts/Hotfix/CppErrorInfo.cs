/*
 * Data holder for the result of one judged C++ run: run result, time and memory used, submission
 * id, user output, samples, case results, printed contents and compile-run state.
 */
using FairyGUI;
using Newtonsoft.Json;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;
using UnityEngine;

namespace Scripts.Hotfix
{
    public class CPPErrorInfo : CodeCommonErrorInfo
    {
        public int runResult;
        public int timeused;
        public string memoryused;
        public string submissionid;
        public string userOut;
        public CppOjSample[] samplesAll;//样例
        public ResultCases[] resultCases;
        public string jsEngineErrorInfo = "";
        public string[] printContents;
        public OJCompileRunState ojCompileRunState;


        public CPPErrorInfo()
        {

        }
    }


}
