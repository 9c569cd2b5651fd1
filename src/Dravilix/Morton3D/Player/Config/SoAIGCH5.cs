/*
 * Extends the H5 scene object for AIGC content. The constructor pulls codeTemplateConfigs out of
 * the raw config JSON, and CreateElements puts a full-screen AIGCH5Element on stage. BuildTree
 * remembers the player so that OnAnsering and OnSubmit can report learning events. OnSubmit also
 * keeps the submitted data, which GetEventData later adds as sessionData.
 */
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoAIGCH5 : SoH5
    {
        public JsonData codeTemplateConfigs { get; private set; }
        
        private IPlayer player;
        private JsonData sessionData;

        public SoAIGCH5(IConfig config, Scene scene) : base(config, scene) 
        {
            if (config == null) return;
            
            /*
             * config data
             * {
             *   "codeTemplateConfigs": [],
             *   "h5Type": 8,
             *   "platformConfigs": {
             *     "screenDirection": 0,
             *     "version": "10.19.0"
             *   },
             *   "textType": "aigcH5",
             *   "video": {}
             * }
             */
            
            try
            {
                var toJson = config.ToString();
                if (toJson.Contains("\\\"") || toJson.Contains("\\u"))
                {
                    toJson = System.Text.RegularExpressions.Regex.Unescape(toJson);
                }
                Debug.Log($"[AIGC] Config: {toJson}");
                JsonData jd = JsonMapper.ToObject(toJson);
                if (jd != null)
                {
                    if (jd.ContainsKey("codeTemplateConfigs")) codeTemplateConfigs = jd["codeTemplateConfigs"];
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[AIGC] Config error: {e.Message}. \ntrace: {e.StackTrace}");
            }
        }

        public override void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Stored for OnAnsering and OnSubmit. Until this runs, player is null and their
            // reports are skipped by the null-conditional calls.
            this.player = player;
            base.BuildTree(player, builder);
        }

        public override void CreateElements(IPlayer player)
        {
            var element = new AIGCH5Element(this, player);
            element.id = id;
            element.name = uniqueName;
            element.MakeFullScreen(true);
            player.AddElementToStage(element);
        }

        public void OnAnsering(JsonData data)
        {
            player?.GetLearningProxy()?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.Answering, SourceType, SourceId, ParentType, ParentId, GetAIGCEventData(data)), false);
        }

        public void OnSubmit(JsonData data)
        {
            sessionData = data;
            
            if (data != null)
            {
                // The h5.param event carries the result field as text when it is present,
                // otherwise the whole submission as JSON. A null result is sent as an empty
                // string.
                var result = data.ContainsKey("result") ? data["result"]?.ToString() : data.ToJson();
                EventManager.FireEvent("h5.param", result ?? string.Empty);
            }
            
            player?.GetLearningProxy()?.ReportLearningEvent(EventBuilder.BuildEventJson(EventBuilder.EventType.End, SourceType, SourceId, ParentType, ParentId, GetAIGCEventData(data)), false);
        }

        public override JsonData GetEventData()
        {
            return GetAIGCEventData(sessionData);
        }

        public JsonData GetAIGCEventData(JsonData sessionData)
        {
  	        // The parameter shadows the sessionData field. Callers pass either the stored
  	        // submission or fresh answering data, and null adds nothing to the base event data.
  	        var json = base.GetEventData();
  	        if (sessionData != null)
  	        {
                json["sessionData"] = sessionData;
  	        }
  	        return json;
        }
    }
}
