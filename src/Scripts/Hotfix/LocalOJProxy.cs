using System;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Judges a run locally from the run's result JSON ("resultCases" with a "result" each) and
    /// turns judged runs into the JSON the IDE page reads.
    /// </summary>
    public static class LocalOJProxy
    {
        /// <summary>Whether free compilation is open (runs are then not reported as judged).</summary>
        public static bool IsFreeCompilationAccess;

        /// <summary>The judged cases of <paramref name="requestResult"/>; null when it is not readable JSON.</summary>
        public static FSTask<OJJudgeResult> JudgeCommitCode(string requestResult)
        {
            OJJudgeResult judged = null;
            try
            {
                JsonData data = JsonMapper.ToObject(requestResult ?? "{}");
                judged = new OJJudgeResult();
                if (data.IsObject && data.ContainsKey("resultCases") && data["resultCases"] != null && data["resultCases"].IsArray)
                {
                    JsonData cases = data["resultCases"];
                    judged.resultCases = new OJJudgeResultCase[cases.Count];
                    for (int i = 0; i < cases.Count; i++)
                    {
                        JsonData c = cases[i];
                        judged.resultCases[i] = new OJJudgeResultCase
                        {
                            result = c.ContainsKey("result") ? (int)c["result"] : -1,
                            userout = c.ContainsKey("userout") && c["userout"] != null ? c["userout"].ToString() : string.Empty,
                            timeused = c.ContainsKey("timeused") ? (int)c["timeused"] : 0,
                            memoryused = c.ContainsKey("memoryused") ? (int)c["memoryused"] : 0,
                        };
                    }
                }
            }
            catch (Exception e)
            {
                HotLog.Error(e);
                judged = null;
            }
            return FSTask.FromResult(judged);
        }

        /// <summary>The JSON of a judged run for the page.</summary>
        public static string ParsedResultJsonString(OJParserResult result)
        {
            var data = new JsonData();
            data["requestErrorStatus"] = (int)result.requestErrorStatus;
            OJJudgeResult judged = result.parsedResult;
            if (judged != null)
            {
                data["status"] = judged.status;
                data["statusDescription"] = judged.statusDescription ?? string.Empty;
                data["errInfo"] = judged.errInfo ?? string.Empty;
                var cases = new JsonData();
                cases.SetJsonType(JsonType.Array);
                foreach (OJJudgeResultCase c in judged.resultCases)
                {
                    var item = new JsonData();
                    item["result"] = c.result;
                    item["status"] = c.ojStatus;
                    item["statusDescription"] = c.statusDescription ?? string.Empty;
                    cases.Add(item);
                }
                data["resultCases"] = cases;
            }
            return data.ToJson();
        }

        /// <summary>The JSON of a run that only printed <paramref name="message"/>.</summary>
        public static string OutputString(string message)
        {
            var data = new JsonData();
            data["output"] = message ?? string.Empty;
            return data.ToJson();
        }
    }
}
