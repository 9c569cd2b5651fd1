using System;
using LitJson;

namespace VeryFS.Framework.Runtime
{
    /// <summary>Helpers for the judging results that the OJ and the JS engine hand back.</summary>
    public static class BehaviorUtil
    {
        /// <summary>
        /// The judge result proper of <paramref name="ojData"/>: its "extendJudgeResult" object
        /// when it has one, otherwise the data itself (a null stays null).
        /// </summary>
        public static JsonData GetExtendJudgeResult(JsonData ojData)
        {
            if (ojData != null && ojData.IsObject && ojData.ContainsKey("extendJudgeResult"))
            {
                JsonData extend = ojData["extendJudgeResult"];
                if (extend != null && extend.IsObject)
                {
                    return extend;
                }
            }
            return ojData;
        }
    }
}
