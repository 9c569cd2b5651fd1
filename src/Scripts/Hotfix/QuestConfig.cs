/*
 * Parses a quest's taskConfig, which may arrive as a nested object or as a JSON-encoded string,
 * into an id, name, description, content config and completion condition. The content class is
 * chosen from content.type: RESOURCE_FILE gives an image or video config based on the first media
 * file, and LEARNING_LINK gives a path config. With no content key, a CORRECT_MISTAKE task type on
 * the outer object gives a mistakes config. The completion condition is parsed last because its
 * ALL_COMPLETE case depends on the content chosen here.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public sealed class QuestConfig
    {
        public int id;
        public string name;
        public string desc;
        public QuestCompletionCondition CompletionCondition;
        public QuestContentParamConfig QuestContent;


        public void FromJson(JsonData source)
        {
            var config = source["taskConfig"];
            // A string-valued taskConfig is parsed again with JsonMapper, so the reads that follow
            // work on an object in either case.
            if (config.IsString)
            {
                config = JsonMapper.ToObject((string)config);
            }

            id = config.ReadInt("id");
            name = config.ReadString("taskName");
            desc = config.ReadString("taskDescription");
            if (config.ContainsKey("content"))
            {
                var content = config["content"];
                var contentType = content.ReadString("type");
                if (contentType == "RESOURCE_FILE")
                {
                    var source1 = content["body"];
                    var sourceFiles = source1["mediaFiles"];
                    QuestContentParamConfig radioContent = null;
                    // Only the first file's type picks the class, but the whole mediaFiles array
                    // goes to FromJson. An empty array or any other media type leaves QuestContent
                    // null.
                    if (sourceFiles.Count > 0)
                    {
                        var file = sourceFiles[0];
                        var mediaType = file.ReadString("type");
                        switch (mediaType)
                        {
                            case "IMAGE":
                                radioContent = new ImageParamConfig();
                                break;
                            case "VIDEO":
                                radioContent = new VideoParamConfig();
                                break;
                        }
                    }

                    if (radioContent != null)
                    {
                        radioContent.FromJson(sourceFiles);
                    }
                    QuestContent = radioContent;
                }
                else
                {
                    // Content types other than the two handled leave QuestContent unchanged.
                    if (contentType == "LEARNING_LINK")
                    {
                        QuestContent = new ContentPathParamConfig();
                        QuestContent.FromJson(content["body"]);
                    }
                }
            }
            else
            {
                // taskType is read from the outer quest object, not from config, which is why
                // Quest passes its whole JSON.
                var taskType = source.ReadString("taskType");
                if (taskType == "CORRECT_MISTAKE")
                {
                    QuestContent = new MistakesParamConfig();
                    QuestContent.FromJson(config);
                }
            }

            // Without this key CompletionCondition stays null, and Quest.ConditionDesc then falls
            // back to its fixed text.
            if (config.ContainsKey("completionCondition"))
            {
                CompletionCondition = ConditionFromJson(QuestContent, config["completionCondition"]);
            }
        }

        public static QuestCompletionCondition ConditionFromJson(QuestContentParamConfig content, JsonData json)
        {
            var conditionType = json.ReadString("conditionType");

            switch (conditionType)
            {
                case "WATCH_DURATION":
                    return new WatchDurationSecondsCondition
                    {
                        RequiredSeconds = json.ReadInt("watchDurationSeconds"),
                    };
                case "WATCH_PROGRESS":
                    return new WatchDurationPercentCondition
                    {
                        RequiredPercent = json.ReadInt("watchProgressPercent"),
                    };
                case "ALL_COMPLETE":
                    // The same ALL_COMPLETE type gives a mistakes-specific condition only for
                    // mistakes content. Any other content, including null, gives
                    // AllCompleteCondition.
                    if (content is MistakesParamConfig)
                    {
                        return new CorrectMistakesCondition();
                    }

                    return new AllCompleteCondition();
                default:
                    // Unknown condition types return null, which has the same effect as having no
                    // condition at all.
                    HotLog.Debug("[QuestManager] not supported condition " + conditionType);
                    return null;
            }
        }
    }
}
