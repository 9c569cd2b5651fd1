/*
 * Holds one judged test case result and fetches that case's input or expected output text.
 * GetCaseInfoData turns the raw caseInfo JSON into a cached CaseInfo. GetInputOutContent uses
 * inline text or downloads it from the case's url. SetInoutContent runs that fetch and delivers
 * the text through a callback unless cancelled.
 */
using System;
using System.Threading;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// "cases":[
    /// "runResult":0
    /// "timeused":0
    /// "memoryused:0
    /// ]
    /// </summary>
    public class ResultCases
    {
        /// <summary>
        /// Cache for GetCaseInfoData; once built it is returned as is, so later changes to caseInfo
        /// are not seen.
        /// </summary>
        private CaseInfo _caseInfo;
        public int result { get; set; }
        public int runResult { get; set; }
        public int timeused { get; set; }
        public int memoryused { get; set; }
        public string errormessage { get; set; }
        public string userout { get; set; }
        public int groupNum { get; set; }
        public float groupScore { get; set; }
        public int groupRunResult { get; set; }
        public LitJson.JsonData caseInfo { get; set; }
        public CaseInfo GetCaseInfoData
        {
            get
            {
                // While caseInfo is null nothing is cached and null is returned, so a later call
                // can still build the object once caseInfo is set. Missing keys are read with ""
                // or 0 given as the default.
                if(_caseInfo!=null)
                    return _caseInfo;
                if (caseInfo != null)
                {
                    _caseInfo = new CaseInfo()
                    {
                        input = caseInfo.ReadString("input", ""),
                        inurl = caseInfo.ReadString("inurl", ""),
                        output = caseInfo.ReadString("output", ""),
                        outurl = caseInfo.ReadString("outurl", ""),
                        sampleType = caseInfo.ReadInt("sampleType", 0),
                        type = caseInfo.ReadInt("type", 0),
                        problemId = caseInfo.ReadInt("problemId", 0),
                        sequence = caseInfo.ReadInt("sequence", 0),
                    };
                }
                return _caseInfo;
            }
        }

        /// <summary>
        /// 从相关数据中装配正确的对应内容
        /// </summary>
        public async void SetInoutContent(ResultCaseInoutType resultCaseInoutType, Action<string> callBack, CancellationToken cancellationToken = new CancellationToken())
        {
            try
            {
                // Any enum value other than In or Out skips both cases and hands an empty string
                // to the callback.
                var result = "";
                switch (resultCaseInoutType)
                {
                    case ResultCaseInoutType.In:
                        result = await GetInputOutContent(ResultCaseInoutType.In);
                        break;
                    case ResultCaseInoutType.Out:
                        result = await GetInputOutContent(ResultCaseInoutType.Out);
                        break;
                }
                // The token is checked only after the fetch finishes, so it does not stop the
                // download; it only suppresses the callback.
                if (!cancellationToken.IsCancellationRequested)
                {
                    callBack?.Invoke(result);
                }
            }
            catch (Exception e)
            {
                // On an exception only the stack trace is logged, and the callback is not called.
                IL2Log.LogError(e.StackTrace, "SetInoutContent");
            }
        }

        private async FSTask<string> GetInputOutContent(ResultCaseInoutType resultCaseInoutType)
        {
            string url = string.Empty;
            byte[] buffer = null;
            try
            {
                var caseInfo = GetCaseInfoData;
                if(caseInfo == null)
                {
                    return string.Empty;
                }
                switch (resultCaseInoutType)
                {
                    case ResultCaseInoutType.In:
                        // An empty inurl means the content is stored inline, so input is returned
                        // without a request; outurl and output follow the same rule below.
                        if (string.IsNullOrEmpty(caseInfo.inurl))
                        {
                            return caseInfo.input;
                        }
                        else
                        {
                            url = caseInfo.inurl;
                        }
                        break;
                    case ResultCaseInoutType.Out:
                        if (string.IsNullOrEmpty(caseInfo.outurl))
                        {
                            return caseInfo.output;
                        }
                        else
                        {
                            url = caseInfo.outurl;
                        }
                        break;
                }
                if(url.StartsWith("/") || url.StartsWith("//"))
                {
                    url = url.TrimStart('/');
                    Debug.Log("移除开头的协议->"+url);
                }

                if (!url.StartsWith("http") && !url.StartsWith("//"))//一些地址没有开头的协议，故需要补齐开头的协议
                {
                    url = "https://" + url;
                }

                // Downloads under the CppNewCache name. If an exception occurs before this
                // returns, it is logged by message and the null buffer is still decoded below.
                buffer = await PythonSoftUtil.GetContentFromServer(url, null, true, true, "CppNewCache");
            }
            catch (Exception e)
            {
                IL2Log.LogError(e.Message, "GetInputOutContent");
            }
            return IL2CppUtility.GetEncodingBOMStr(buffer);
        }
    }
}
