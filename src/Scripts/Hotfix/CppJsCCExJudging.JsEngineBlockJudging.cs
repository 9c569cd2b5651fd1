using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public partial class CppJsCCExJudging
    {
        private readonly List<string> printBuffer = new List<string>();

        /// <summary>Whether the next explanation request uses the extra judging's external key (cleared after the request).</summary>
        public bool isUseExExternalKey { get; set; } = false;

        /// <summary>Where the judging block is made when the IDE's own "Code" view controller is there.</summary>
        public CppCloudCompilationDef.ExJudgingBlockType MvcExJudgingBlockType { get; set; } = CppCloudCompilationDef.ExJudgingBlockType.Mvc;

        /// <summary>Where the judging block is made when the IDE runs in an external view.</summary>
        public CppCloudCompilationDef.ExJudgingBlockType ExViweExJudgingBlockType { get; set; } = CppCloudCompilationDef.ExJudgingBlockType.ExView;

        /// <summary>Whether the JS engine's block judging of the current run has ended.</summary>
        public bool isCppCodeJSEngineBlockJudingFinished { get; set; } = false;

        /// <summary>Whether the last parse ended with an error of its output ("SpaceOutput" and the like).</summary>
        public bool isSpaceOutputEventError { get; private set; } = false;

        /// <summary>Logs an exception of the judging with the data that caused it and where (a line or step).</summary>
        public void ExceptionResultReport(string title, string data, string position)
        {
            global::IL2Log.LogError($"{title} position:{position} data:{data}", jsCppExJudgingLogTag);
        }

        /// <summary>Logs an exception of the judging.</summary>
        public void ExceptionReport(string message)
        {
            global::IL2Log.LogError(message, jsCppExJudgingLogTag);
        }

        /// <summary>
        /// Starts the JS engine's block judging of <paramref name="data"/> (the code and the
        /// forced parse content) in the page of <paramref name="loader"/>, with the block made as
        /// <paramref name="blockType"/>. The page answers with a status, a message and its output
        /// lines; the output is buffered for <see cref="ForcePrintPrintBuffer"/>,
        /// <paramref name="onEnd"/> gets the status and message and the judging is marked
        /// finished. With no answer (no page engine) the judging stays unfinished.
        /// </summary>
        public void StartJsCcInited(JsonData data, BrowserScriptLoader loader, Action<string, string> onEnd, CppCloudCompilationDef.ExJudgingBlockType blockType)
        {
            isCppCodeJSEngineBlockJudingFinished = false;
            isJsCppExJudgingScratchFinish = false;
            printBuffer.Clear();
            if (loader == null)
            {
                ExceptionReport("StartJsCcInited: no page loader");
                return;
            }
            JsonData args = new JsonData();
            args.SetJsonType(JsonType.Object);
            args["data"] = data;
            args["blockType"] = (int)blockType;
            string answer = loader.parser.RunFuncOnce(null, false, "StartJsCc", args);
            if (string.IsNullOrEmpty(answer))
            {
                JsCcExJudgingLog("StartJsCcInited: the page gave no answer");
                return;
            }
            JsonData reply;
            try
            {
                reply = JsonMapper.ToObject(answer);
            }
            catch (Exception e)
            {
                ExceptionResultReport("StartJsCcInited: the answer is not JSON", answer, e.Message);
                return;
            }
            if (reply.IsObject && reply.ContainsKey("output") && reply["output"] != null && reply["output"].IsArray)
            {
                JsonData output = reply["output"];
                for (int i = 0; i < output.Count; i++)
                {
                    printBuffer.Add(output[i] != null ? output[i].ToString() : string.Empty);
                }
            }
            string status = reply.IsObject ? reply.ReadString("status", string.Empty) : string.Empty;
            string message = reply.IsObject ? reply.ReadString("msg", string.Empty) : string.Empty;
            isCppCodeJSEngineBlockJudingFinished = true;
            onEnd?.Invoke(status, message);
        }

        /// <summary>
        /// Records how a parse ended: <paramref name="isError"/> whether it failed,
        /// <paramref name="hasOutputError"/> whether the failure was an error of the output.
        /// </summary>
        public void ParseSpaceOutputEventError(bool isError, bool hasOutputError)
        {
            isSpaceOutputEventError = isError && hasOutputError;
            JsCcExJudgingLog($"ParseSpaceOutputEventError isError:{isError} hasOutputError:{hasOutputError}");
        }

        /// <summary>Prints the buffered output of the judging to the terminal at once and empties the buffer.</summary>
        public void ForcePrintPrintBuffer(string reason)
        {
            JsCcExJudgingLog($"ForcePrintPrintBuffer {reason} lines:{printBuffer.Count}");
            for (int i = 0; i < printBuffer.Count; i++)
            {
                PrintToTerminal?.Invoke(printBuffer[i], false);
            }
            printBuffer.Clear();
        }
    }
}
