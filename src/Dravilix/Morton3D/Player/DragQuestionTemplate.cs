/*
 * Turns a drag-and-drop question's config into a template. The constructor reads questionItem and
 * builds one HotArea per hotAreas entry, each with its own adsorption areas, and one QuestionDrag
 * per drags entry. When the question is flagged isRecommend, it then points their image resources
 * at a per-question folder. BuildAnswerFromJson goes the other way, rebuilding a
 * DragQuestionAnswer from a stored answer JSON. CreateExamQuestionContent pairs the template with
 * the drag content view. The nested types only parse fields, apart from setting the resource
 * folder.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Linq;
using Dravilix.Morton3D.Player.Config;
using FairyGUI;
using System;

namespace Dravilix.Morton3D.Player
{
    public class DragQuestionTemplate : QuestionTemplate
    {
        /// <summary>
        /// Drop targets parsed from questionItem.hotAreas, kept in config order.
        /// </summary>
        public HotArea[] hotAreas;
        /// <summary>
        /// Draggable items parsed from questionItem.drags, kept in config order.
        /// </summary>
        public QuestionDrag[] drags;

        public DragQuestionTemplate(IConfig config) : base(config)
        {
            name = "DragQuestion";
            // Every question-specific field lives under questionItem, but isRecommend is read from
            // the top-level config instead.
            var dnd = config.Read("questionItem");
            var isRecommend = config.ReadBool("isRecommend", false);
            // The folder name is set after each HotArea is built, because its constructor creates
            // the image resources first. With isRecommend set, a question id of 42 gives the
            // folder "42"; otherwise the name is empty.
            hotAreas = dnd.ReadArray("hotAreas").Select((i) =>
            {
                var area = new HotArea(i);
                area.SetQuestionResDirName(isRecommend?$"{commonConfig.questionId}":"");
                return area;
            }).ToArray();
            // Applies the same folder rule as for the hot areas to each drag item.
            drags = dnd.ReadArray("drags").Select((i) =>
            {
                var d = new QuestionDrag(i);
                d.SetQuestionResDirName(isRecommend ? $"{commonConfig.questionId}" : "");
                return d;
            }).ToArray();
        }

        /// <summary>
        /// 从 OpenAPI 答案 JSON 构建拖拽题答案
        /// </summary>
        public override IQuestionAnswer BuildAnswerFromJson(JsonData answerJson)
        {
            // isRight is read before any shape check, so it must be present even when the method
            // ends up returning null. Only the value 1 counts as right.
            int isRight = (int)answerJson["isRight"];
            // Only the first entry of the answer array is used. A missing or empty array, a type
            // other than sequence, or an empty data array each fall through to return null.
            if (answerJson.ContainsKey("answer") && answerJson["answer"].IsArray && answerJson["answer"].Count > 0)
            {
                var answerItem = answerJson["answer"][0];
                string type = (string)answerItem["type"];
                if (type == "sequence" && answerItem["data"].IsArray && answerItem["data"].Count > 0)
                {
                    // 解析多个sequence数组并从0开始存储
                    var dataList = new List<int[]>();
                    for (int i = 0; i < answerItem["data"].Count; i++)
                    {
                        // Each data element is itself a JSON string holding an int array, so it is
                        // parsed a second time. For example, data ["[1,2]","[3]"] becomes the list
                        // [[1,2],[3]], one array per element in the same order.
                        var dataArray = JsonMapper.ToObject((string)answerItem["data"][i]);
                        var int2Array = new int[dataArray.Count];
                        for (int j = 0; j < dataArray.Count; j++)
                        {
                            int2Array[j] = (int)dataArray[j];
                        }
                        dataList.Add(int2Array);
                    }
                    
                    // 构建 dataDetails 为 List<int>
                    List<int> detailsList = null;
                    // dataDetails stays null unless a non-empty array is present. Otherwise each
                    // entry's isRight is copied in order, so [{isRight:1},{isRight:0}] gives
                    // [1,0].
                    if (answerItem.ContainsKey("dataDetails") && 
                        answerItem["dataDetails"].IsArray && 
                        answerItem["dataDetails"].Count > 0)
                    {
                        detailsList = new List<int>();
                        for (int i = 0; i < answerItem["dataDetails"].Count; i++)
                        {
                            detailsList.Add((int)answerItem["dataDetails"][i]["isRight"]);
                        }
                    }
                    
                    // The run count is passed as 0 when rebuilding from stored JSON.
                    var answer = new DragQuestionAnswer(
                        isRight == 1,
                        dataList,
                        detailsList,
                        0
                    );
                    
                    // The three timing fields are copied only when their keys exist; absent keys
                    // leave whatever the constructor set.
                    if (answerJson.ContainsKey("beginTime"))
                    {
                        answer.BeginTime = (long)answerJson["beginTime"];
                    }
                    if (answerJson.ContainsKey("costSec"))
                    {
                        answer.CostSec = (long)answerJson["costSec"];
                    }
                    if (answerJson.ContainsKey("timestamp"))
                    {
                        answer.Timestamp = (long)answerJson["timestamp"];
                    }
                    
                    return answer;
                }
            }
            
            return null;
        }

        /// <summary>
        /// One snapping region of a hot area, read from an adsorptionAreas entry. The parameterless
        /// constructor leaves every field at its default.
        /// </summary>
        public class QuestionDragAdsorptionArea
        {
            public string id;
            public Vector2 pos;
            public int width;
            public int height;
            public string webPicUrl;
            public float scale;
            public QuestionDragAdsorptionArea(IConfig config)
            {
                id = config.ReadString("id");
                // coordinate is an object with x and y ints, read once per axis.
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                width = config.ReadInt("width", 0);
                height = config.ReadInt("height", 0);
                webPicUrl = config.ReadString("webPicUrl");
                // scaleValue is a percentage with 100 as default, so 100 gives 1.0 and 150 gives
                // 1.5. Dividing by 100f keeps the fraction.
                scale = config.ReadInt("scaleValue",100) / 100f;
            }
            public QuestionDragAdsorptionArea()
            {
            }
        }

        /// <summary>
        /// A drop target: what it accepts, where it sits, its two optional pictures and its
        /// snapping regions.
        /// </summary>
        public class HotArea
        {
            public enum DragType
            {
                SINGLE,
                MULTIPLE,
                ANY
            }

            public enum AnswerUsageCount
            {
                NONE,
                ONCE,
                MULTIPLE
            }

            public DragType dragType;
            public bool isSwitch;
            /// <summary>
            /// Ids are taken as given from objectIds; nothing here checks them against the drags
            /// array.
            /// </summary>
            public int[] objectIds;
            public bool isOrder;
            public Vector2 pos;
            public int displayBoxWidth;
            public int displayBoxHeight;
            public QuestionDragAdsorptionArea[] adsorptionAreas;
            public IOnlineRes initialPicUrl;
            public IOnlineRes picUrl;
            public AnswerUsageCount answerUsageCount = AnswerUsageCount.NONE;

            public HotArea(IConfig config)
            {
                // dragType must match SINGLE, MULTIPLE or ANY exactly. Enum.Parse without
                // ignoreCase is case-sensitive and throws on any other text.
                dragType = (DragType)Enum.Parse(typeof(DragType), config.ReadString("dragType"));
                isSwitch = config.ReadBool("isSwitch");

                objectIds = config.ReadIntArray("objectIds");

                isOrder = config.ReadBool("isOrder");
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                // The width is read from the displayBoxWeight key.
                displayBoxWidth = config.ReadInt("displayBoxWeight");
                displayBoxHeight = config.ReadInt("displayBoxHeight");
                // answerUsageCount stays NONE when the key is absent or its text is empty. Any
                // other text must name NONE, ONCE or MULTIPLE exactly.
                if (config.Has("answerUsageCount"))
                {
                    string uc = config.ReadString("answerUsageCount");
                    if(!string.IsNullOrEmpty(uc))
                        answerUsageCount = (AnswerUsageCount)Enum.Parse(typeof(AnswerUsageCount), uc);
                }
                // An initialPicUrl object wins over the plain webInitialPicUrl string, and picUrl
                // likewise wins over webPicUrl. When neither is usable the field stays null, which
                // SetQuestionResDirName checks for.
                if (config.Has("initialPicUrl"))
                    initialPicUrl = new OnlineRes(config.Read("initialPicUrl"));
                else if (config.Has("webInitialPicUrl") && !config.isNull("webInitialPicUrl"))
                    initialPicUrl = new WebRes(config.ReadString("webInitialPicUrl"));
                if (config.Has("picUrl"))
                    picUrl = new OnlineRes(config.Read("picUrl"));
                else if (config.Has("webPicUrl") && !config.isNull("webPicUrl"))
                    picUrl = new WebRes(config.ReadString("webPicUrl"));

                // Each adsorptionAreas entry becomes one QuestionDragAdsorptionArea, in config
                // order.
                adsorptionAreas = config.ReadArray("adsorptionAreas").Select((i) =>
                {
                    var area = new QuestionDragAdsorptionArea(i);
                    return area;
                }).ToArray();
            }

            /// <summary>
            /// Only the two picture resources get the folder; adsorption areas keep a plain
            /// webPicUrl string.
            /// </summary>
            public void SetQuestionResDirName(string name)
            {
                if (initialPicUrl != null)
                    initialPicUrl.questionDirName = name;
                if (picUrl != null)
                    picUrl.questionDirName = name;
            }
        }

        /// <summary>
        /// A draggable item: four optional resources, position, scale, a maximum and a switch flag.
        /// </summary>
        public class QuestionDrag
        {
            public IOnlineRes initialDragUrl;
            public IOnlineRes dragUrl;
            public int maximum;
            public bool isSwitch;
            public Vector2 pos;
            public float scale;
            public IOnlineRes spineRightUrl;
            public IOnlineRes spineWrongUrl;

            public QuestionDrag(IConfig config)
            {
                // Each of the four resources prefers its object key. It falls back to the matching
                // web string key only when that key is present and not null; otherwise it stays
                // null.
                if (config.Has("initialDragUrl"))
                    initialDragUrl = new OnlineRes(config.Read("initialDragUrl"));
                else if (config.Has("webInitialDragUrl") && !config.isNull("webInitialDragUrl"))
                    initialDragUrl = new WebRes(config.ReadString("webInitialDragUrl"));
                if (config.Has("dragUrl"))
                    dragUrl = new OnlineRes(config.Read("dragUrl"));
                else if (config.Has("webDragUrl") && !config.isNull("webDragUrl"))
                    dragUrl = new WebRes(config.ReadString("webDragUrl"));
                if (config.Has("spineRightUrl"))
                    spineRightUrl = new OnlineRes(config.Read("spineRightUrl"));
                else if (config.Has("webSpineRightUrl") && !config.isNull("webSpineRightUrl"))
                    spineRightUrl = new WebRes(config.ReadString("webSpineRightUrl"));
                if (config.Has("spineWrongUrl"))
                    spineWrongUrl = new OnlineRes(config.Read("spineWrongUrl"));
                else if (config.Has("webSpineWrongUrl") && !config.isNull("webSpineWrongUrl"))
                    spineWrongUrl = new WebRes(config.ReadString("webSpineWrongUrl"));

                maximum = config.ReadInt("maximum");
                isSwitch = config.ReadBool("isSwitch");
                pos = new Vector2(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
                // scaleValue is a percentage read with no default passed, so 80 gives 0.8.
                scale = config.ReadInt("scaleValue") / 100f;
            }

            /// <summary>
            /// Only initialDragUrl and dragUrl receive the folder name; the spine resources are not
            /// touched here.
            /// </summary>
            public void SetQuestionResDirName(string name)
            {
                if (initialDragUrl != null)
                    initialDragUrl.questionDirName = name;
                if (dragUrl != null)
                    dragUrl.questionDirName = name;
            }
            
        }

        /// <summary>
        /// Pairs this template with the drag content view, passing root, question and mode straight
        /// through.
        /// </summary>
        public override ExamQuestionContent CreateExamQuestionContent(GComponent root, Question q, EQuestionContentMode mode)
        {
            return new DragExamQuestionContent(root, q, mode);
        }
    }
}
