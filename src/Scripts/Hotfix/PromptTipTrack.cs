/*
 * Sends analytics events for the receipt and the viewing of a prompt. Both methods look up the
 * prompt's config and send nothing if it is missing. Otherwise they start from the common
 * properties, add the tip number and type plus the chapter, course, node, scene and page from
 * CourseProxy, and send the event by name.
 */
using System.Collections.Generic;
using Scripts.Hotfix.Proxies;
using SensorsAnalytics;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class PromptTipTrack 
    {
        private const string TAG = "[PromptTipTrack]";

        public static string GetTypeStr(ContentType contentType)
        {
            switch (contentType)
            {
                // Maps a content type to its tracking label. Any other value falls through to
                // "unknow".
                case ContentType.TEXT: return "word";
                case ContentType.AUDIO: return "record";
                case ContentType.VIDEO: return "video";
                case ContentType.IMAGES: return "picture";
                case ContentType.IMG_TXT_MIX: return "mix";
            }

            return "unknow";
        }
        
        //触发提示
        public static void TrackTriggerPrompt(string promptId)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            Prompt prompt = appProxy.PromptDatas.GetConfig(promptId);
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (prompt != null)
            {
                Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                // The tip number is the text after the first underscore: "12_3" gives 3 and
                // "a_5_b" gives 5. An id with no underscore is parsed whole, so "7" gives 7. If
                // the chosen part is not an integer, long.Parse throws.
                long tipNum = long.Parse(promptId.Contains("_") ? promptId.Split('_')[1] : promptId);
                properties["context_tipNum"] = tipNum;
                properties["context_tipType"] = GetTypeStr(prompt.contentType);

                properties["chapter_id"] = courseProxy.LearningProxy.ChapterId;
                properties["arrangement_id"] = courseProxy.LearningProxy.CourseId;
                properties["node_id"] = courseProxy.LearningProxy.CurrentNodeId;
                properties["scene_id"] = courseProxy.LearningProxy.CurrentSceneId;
                properties["page"] = courseProxy.GetTrackPageName();

                SensorsDataAPI.Track("learning_assist_tips_recieve", properties);
            }
        }
        //查看提示内容
        public static void TrackReadPrompt(string promptId)
        {
            AppProxy appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Unlike the trigger method, a null PromptDatas simply results in no event here.
            Prompt prompt = appProxy.PromptDatas?.GetConfig(promptId);
            CourseProxy courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            if (prompt != null)
            {
                Dictionary<string, object> properties = appProxy.BuildCommonTrackProperties(true);
                // Parses the id stored on the prompt, not the argument.
                long tipNum = long.Parse(prompt.id.Contains("_") ? prompt.id.Split('_')[1] : prompt.id);
                properties["context_tipNum"] = tipNum;
                properties["context_tipType"] = GetTypeStr(prompt.contentType);
                
                properties["chapter_id"] = courseProxy.LearningProxy.ChapterId;
                properties["arrangement_id"] = courseProxy.LearningProxy.CourseId;
                properties["node_id"] = courseProxy.LearningProxy.CurrentNodeId;
                properties["scene_id"] = courseProxy.LearningProxy.CurrentSceneId;
                properties["page"] = courseProxy.GetTrackPageName();
                
                SensorsDataAPI.Track("learning_assist_tips_check", properties);
            }
        }
        
    }
}
