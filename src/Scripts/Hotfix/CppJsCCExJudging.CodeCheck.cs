using System;

namespace Scripts.Hotfix
{
    public partial class CppJsCCExJudging
    {
        private CppCheckerCombinePackage _checkResult;

        /// <summary>
        /// Waits for a check still running; checks here run to their end inside DoChecking, so
        /// there is nothing to wait for. With <paramref name="keepLast"/> false the last result
        /// is dropped.
        /// </summary>
        public void WaitFinish(bool keepLast)
        {
            if (!keepLast)
            {
                _checkResult = null;
            }
        }

        /// <summary>
        /// Checks <paramref name="code"/> of file <paramref name="fileName"/> with the given check
        /// packages. No local checker engine is present, so the result is "not judged" (-2).
        /// </summary>
        public void DoChecking(string fileName, string code, string[] packages, Action<string> logFun = null)
        {
            _checkResult = new CppCheckerCombinePackage
            {
                TotalResult = -2,
                fileName = fileName,
                packages = packages ?? new string[0]
            };
            logFun?.Invoke($"{jsCppExJudgingLogTag} no local checker: {fileName} not judged ({code?.Length ?? 0} chars)");
        }

        /// <summary>The JSON text of the last check, or an empty string when there is none.</summary>
        public string GetJsonResult(bool clear)
        {
            var json = _checkResult?.ToJsonString() ?? "";
            if (clear)
            {
                _checkResult = null;
            }

            return json;
        }
    }
}
