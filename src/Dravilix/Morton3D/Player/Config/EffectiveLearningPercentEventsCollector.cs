/*
 * Keeps the latest "end" event for each source id, but only for scene and calculBoard sources.
 * Each kept event is a copy whose nested eventData is cut down to costSec and arrangementId and
 * stored as a JSON string. Collect can be called any number of times; a later end event with the
 * same sourceId replaces the earlier one. ToJsonData returns every kept event as one JSON array.
 */
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.App;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// 课堂翻页行为
    /// 在这些场景会发生数据上报
    /// 用来统计有效学习
    /// 1. 点击front，翻页在50%完成时就会发生
    /// 2. 点击back，翻页在90%完成时就会发生
    /// 3. 拖动小鼠标，在拖拽确认时就会发生
    /// 4. 点击鼠标右侧按钮，在50%翻页完成是会发生
    /// </summary>
    public class EffectiveLearningPercentEventsCollector
    {
        /// <summary>
        /// The source type must equal one of these strings exactly; other sources are dropped.
        /// </summary>
        static List<string> filters = new List<string>
        {
            "scene",
            "calculBoard"
        };

        private Dictionary<int, JsonData> eventDataDict = new Dictionary<int, JsonData>();

        public void Collect(JsonData eventData)
        {
            var eventType = eventData.ReadString("eventType");
            if (eventType != "end")
                return;

            var sourceType = eventData.ReadString("sourceType");
            if (!filters.Contains(sourceType))
                return;

            // Copies the top-level keys into a new object, so replacing eventData below changes
            // the copy and not the caller's object. Nested values are shared, not copied.
            var data = new JsonData();
            foreach (var key in eventData.Keys)
            {
                var x = eventData[key];
                data[key] = x;
            }

            // Only costSec and arrangementId survive; other keys such as selected are dropped.
            // Keys that are absent are simply left out.
            var inner = data["eventData"];
            var tmp = new JsonData();
            if (inner.ContainsKey("costSec"))
                tmp["costSec"] = inner["costSec"];
            if (inner.ContainsKey("arrangementId"))
                tmp["arrangementId"] = inner["arrangementId"];

            // The reduced eventData is stored as serialized text rather than as a nested object.
            data["eventData"] = HttpRequest.GetJsonString(tmp);

            var sourceId = eventData.ReadInt("sourceId");
            // Overwrite-or-add, so there is at most one entry per sourceId and the newest one
            // wins.
            if (eventDataDict.ContainsKey(sourceId))
                eventDataDict[sourceId] = data;
            else
                eventDataDict.Add(sourceId, data);
        }

        public JsonData ToJsonData()
        {
            // An explicit array type means that with no collected events the result is an empty
            // array.
            var jsonData = new JsonData();
            jsonData.SetJsonType(JsonType.Array);
            foreach (var kv in eventDataDict)
                jsonData.Add(kv.Value);

            return jsonData;
        }
    }
}
