/*
 * Records that a hint was triggered for this learner and converts that record to and from JSON.
 * ToJsonData writes promptId, readed and, only when non-empty, promptJson; moved is not written.
 * TryParse reads back the same keys.
 */
using System;
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [HotClass]
    public class PromptTriggered
    {
        public string promptId;
        public bool readed;  //提示被显示 有效
        public bool moved = false;  //提示对象发生移动后才能 触发再次显示
        public string promptJson;   // 动态提示

        public JsonData ToJsonData()
        {
            var jsonData = new JsonData();
            jsonData["promptId"] = promptId;
            jsonData["readed"] = readed;
            if (!String.IsNullOrEmpty(promptJson))
                jsonData["promptJson"] = promptJson;
            return jsonData;
        }

        /// <summary>
        /// promptId may be a JSON string or an int; other types leave it unchanged. A missing or
        /// non-bool "readed" throws, which is logged and returns false. promptJson defaults to ""
        /// when absent.
        /// </summary>
        public bool TryParse(JsonData jsonData)
        {
            try
            {
                if (jsonData["promptId"].IsString)
                    promptId = (string) jsonData["promptId"];
                else if (jsonData["promptId"].IsInt)
                    promptId = ((int) jsonData["promptId"]).ToString();
                readed = (bool) jsonData["readed"];
                promptJson = jsonData.ReadString("promptJson", "");
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogErrorFormat("PromptReaded TryParse error {0}", e.ToString());
                return false;
            }
        }
    }
}
