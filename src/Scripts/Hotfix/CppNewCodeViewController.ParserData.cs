using System;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class CppNewCodeViewController
    {
        /// <summary>The view controller registered with the facade under <paramref name="name"/> (null when none).</summary>
        private ICodeIdeViewController ViewController(string name)
        {
            return VeryFacade.Instance.ViewController<ICodeIdeViewController>(name);
        }

        /// <summary>
        /// Prints <paramref name="str"/> to the terminal as a result of kind
        /// <paramref name="resultType"/>; an error kind prints as an error.
        /// <paramref name="force"/> asks for the print even while output is held back; this
        /// terminal prints at once anyway.
        /// </summary>
        private void PrintToTerminal(string str, bool error, bool force, PregResultTypes resultType = PregResultTypes.Normal)
        {
            PrintToTerminal(str, error || resultType == PregResultTypes.Error);
        }

        /// <summary>
        /// Keeps the grammar data that the parser made (<paramref name="fromCache"/> whether it
        /// came from the local cache) as the OJ data later runs read.
        /// </summary>
        private void OnCppGrammarConfigReady(JsonData jsonData, bool fromCache)
        {
            allOJData = jsonData != null ? jsonData.ToJson() : null;
            IL2Log.Log($"OnCppGrammarConfigReady fromCache:{fromCache} length:{(allOJData == null ? 0 : allOJData.Length)}", TAG);
        }

        /// <summary>
        /// The content the parser must take as it is: the question's front and rear code
        /// ("frontCode", "rearCode") when it has them, else null.
        /// </summary>
        private FSTask<JsonData> GetForceParseJSONData()
        {
            string[] frontRear = _cppCodeCommonInfo?.codeCommonRegConfig?.frontRearCodeMobile;
            if (frontRear == null || frontRear.Length == 0)
            {
                return FSTask.FromResult<JsonData>(null);
            }
            JsonData data = new JsonData();
            data.SetJsonType(JsonType.Object);
            data["frontCode"] = frontRear[0] ?? string.Empty;
            data["rearCode"] = frontRear.Length > 1 ? (frontRear[1] ?? string.Empty) : string.Empty;
            return FSTask.FromResult(data);
        }

        /// <summary>
        /// The text of a translation reply: the "result", "data" or "content" string of a JSON
        /// object reply, otherwise the reply itself (null becomes empty).
        /// </summary>
        private string ParseTranslateResult(string reply)
        {
            if (string.IsNullOrEmpty(reply))
            {
                return string.Empty;
            }
            string trimmed = reply.Trim();
            if (!trimmed.StartsWith("{", StringComparison.Ordinal))
            {
                return reply;
            }
            try
            {
                JsonData data = JsonMapper.ToObject(trimmed);
                string[] keys = { "result", "data", "content" };
                for (int i = 0; i < keys.Length; i++)
                {
                    if (data.ContainsKey(keys[i]) && data[keys[i]] != null && data[keys[i]].IsString)
                    {
                        return (string)data[keys[i]];
                    }
                }
            }
            catch (Exception e)
            {
                IL2Log.LogError("ParseTranslateResult: " + e.Message, TAG);
            }
            return reply;
        }

        /// <summary>
        /// Counts an OJ error of <paramref name="ojData"/> (a non-zero "code"): kind 0 is a compile
        /// error, 1 a judging error, 2 a stage script error.
        /// </summary>
        private FSTask RecordOJError(JsonData ojData, int errorKind)
        {
            var parsed = _cppCodeCommonInfo.ParseOJResults(ojData);
            if (parsed.code != 0)
            {
                switch (errorKind)
                {
                    case 1:
                        _cppCodeCommonInfo.JudgeWrongNumber++;
                        break;
                    case 2:
                        _cppCodeCommonInfo.StageJsWrongNumber++;
                        break;
                    default:
                        _cppCodeCommonInfo.CompileWrongNumber++;
                        break;
                }
                IL2Log.Log($"RecordOJError kind:{errorKind} code:{parsed.code} type:{parsed.type}", TAG);
            }
            return FSTask.Empty;
        }
    }
}
