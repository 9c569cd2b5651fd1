/*
 * Content parameter configs, each parsing its own JSON shape in FromJson: a content path wrapped
 * into a one-chapter unit detail, an image URL list, a single video URL, and an empty config for
 * mistakes. The parsed values are exposed through properties that stay unset until FromJson runs.
 */
using LitJson;

namespace Scripts.Hotfix
{
    public abstract class QuestContentParamConfig
    {
        public abstract QuestContentType ContentType { get; }

        public abstract void FromJson(JsonData json);
    }

    public sealed class ContentPathParamConfig : QuestContentParamConfig
    {
        public int Id { get; set; }
        public override QuestContentType ContentType => QuestContentType.ContentPath;
        public UnitItemDetailInfo DetailInfo { get; private set; }
        public override void FromJson(JsonData json)
        {
            // The raw json is wrapped as the item of a LEARNING_LINK entry, so that it is parsed
            // as a single learning-link chapter.
            var chapter = new MortonUnitChapter();
            var jsonData = new JsonData();
            jsonData["itemType"] = "LEARNING_LINK";
            jsonData["item"] = json;
            chapter.TryParse(jsonData);
            var part = new Part();
            part.chapters.Add(chapter);

            // The detail holds one part containing that one chapter, with the finished flag off
            // and zero counts.
            UnitItemDetailInfo detailInfo = new UnitItemDetailInfo
            {
                finishFlag = false,
                commitHomeworkCount = 0,
                commentFlag = 0,
                avatar = string.Empty
            };
            detailInfo.parts.Add(part);
            DetailInfo = detailInfo;
        }
    }

    public sealed class ImageParamConfig : QuestContentParamConfig
    {
        public string[] Urls { get; set; }
        public override QuestContentType ContentType => QuestContentType.Image;

        public override void FromJson(JsonData json)
        {
            var list = new System.Collections.Generic.List<string>();
            // json must be an array of objects. Entries with a missing or empty url are skipped,
            // and the rest are passed through WebAPI.AddHttpPrefix.
            for (int i = 0; i < json.Count; i++)
            {
                var url = VeryFS.Framework.App.JsonDataExtension.ReadString(json[i], "url", "");
                if (string.IsNullOrEmpty(url) == false)
                {
                    list.Add(WebAPI.AddHttpPrefix(url));
                }
            }

            Urls = list.ToArray();
        }
    }

    public sealed class VideoParamConfig : QuestContentParamConfig
    {
        public string VideoPath { get; set; }
        public override QuestContentType ContentType => QuestContentType.Video;

        public override void FromJson(JsonData json)
        {
            var list = new System.Collections.Generic.List<string>();
            for (int i = 0; i < json.Count; i++)
            {
                var url = VeryFS.Framework.App.JsonDataExtension.ReadString(json[i], "url", "");
                if (string.IsNullOrEmpty(url) == false)
                {
                    list.Add(WebAPI.AddHttpPrefix(url));
                }
            }

            // Only the first usable URL is kept, and if there is none, VideoPath keeps its
            // previous value.
            if (list.Count > 0)
            {
                VideoPath = list[0];
            }
        }
    }

    public sealed class MistakesParamConfig : QuestContentParamConfig
    {
        public override QuestContentType ContentType => QuestContentType.Mistakes;
        /// <summary>
        /// No parameters are read for mistake content.
        /// </summary>
        public override void FromJson(JsonData json) { }
    }
}
