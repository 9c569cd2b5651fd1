/*
 * Defines selectable choice options and the four actions they accept: Appear, Disappear, Select
 * and UnSelect. Clicking an option toggles its isSelected flag through a selector tree and then
 * runs the matching action's subtree. Each action ends by sending a dispatcher event named
 * "{prefix}_{uniqueName}_{actionId}". BuildEvent subscribes command trees to exactly those names,
 * so event prefixes must stay the same on both sides. Subclasses create the on-screen element and
 * call AddClickEvent.
 */
using System;
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;
using System.Linq;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoChoiceQuestion : SceneObject
    {
        public const string TypeName = "ChoiceQuestion";
        public const string TAG = "[SoChoiceQuestion]";
        /// <summary>
        /// Reports this object to the event builder as a choice question.
        /// </summary>
        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.ChoiceQuestion;
        /// <summary>
        /// Toggled only by the click tree. It starts unselected for every new object.
        /// </summary>
        public bool isSelected = false;
        /// <summary>
        /// Percentage scale, where 100 means 1.0. The Appear action divides it by 100, so 150 gives
        /// 1.5.
        /// </summary>
        public int scaleValue = 100;
        // 新增字段，对应映射配置中的 uuid, showType, objectName
        public readonly string uuid;
        public readonly string showType;
        public readonly string objectName;

        public SoChoiceQuestion(IConfig config) : base(config)
        {
            scaleValue = config.ReadInt("scaleValue", 100);
            // The cast on the first arm gives the switch expression the type ObjectAction. Unknown
            // action types throw during construction.
            actions = config.ReadArray("actions").Select<IConfig, ObjectAction>(i =>
            {
                var actionType = i.ReadString("actionType");
                return actionType switch
                {
                    "Appear" => (ObjectAction)new ChoiceQuestionAppearAction(this, i),
                    "Disappear" => new ChoiceQuestionDisappearAction(this, i),
                    "Select" => new ChoiceQuestionSelectAction(this, i),
                    "UnSelect" => new ChoiceQuestionUnSelectAction(this, i),
                    _ => throw new NotSupportedException("Not support action type: " + actionType),
                };
            }).ToArray();
            
            // 读取映射参数
            uuid = config.ReadString("uuid", "");
            showType = config.ReadString("showType", "");
            objectName = config.ReadString("objectName", "");
        }

        

        public override void CreateElements(IPlayer player)
        {
        }

        private bool CheckIsSelectedFalse()
        {
            return !isSelected;
        }

        private BTNodeStatus HandleSelectLogic()
        {
            isSelected = true;
            Debug.Log("[SoChoiceQuestion] Selected: " + this.uniqueName);
            return BTNodeStatus.Success;
        }

        private BTNodeStatus HandleUnSelectLogic()
        {
            isSelected = false;
            Debug.Log("[SoChoiceQuestion] UnSelected: " + this.uniqueName);
            return BTNodeStatus.Success;
        }
        
        /// <summary>
        /// Matches by event type rather than id. "isSelected" returns the first Select action and
        /// "unSelect" returns the first UnSelect action. Any other value returns null.
        /// </summary>
        private ObjectAction FindObjectActionById(string eventType)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                ObjectAction action = actions[i];
                if (eventType == "isSelected" && action is ChoiceQuestionSelectAction)
                    return action;
                if (eventType == "unSelect" && action is ChoiceQuestionUnSelectAction)
                    return action;
            }

            return null;
        }

        /// <summary>
        /// When several Select or UnSelect actions exist, the loop keeps the last of each. A
        /// missing one stays null and is spliced in as an empty tree.
        /// </summary>
        public void AddClickEvent(IPlayer player, GUIElement element)
        {
            ChoiceQuestionSelectAction selectAction = null;
            ChoiceQuestionUnSelectAction unSelectAction = null;

            foreach (var action in actions)
            {
                if (action is ChoiceQuestionSelectAction fadeIn)
                {
                    selectAction = fadeIn;
                }
                else if (action is ChoiceQuestionUnSelectAction fadeOut)
                {
                    unSelectAction = fadeOut;
                }
            }

            // 3. 构建统一的点击行为树
            // 结构：Selector (选择器)
            // -> Sequence A (条件: 未选中) -> 执行 Select 星枝
            // -> Sequence B (条件: 已选中) -> 执行 UnSelect 星枝
            var clickBtBuilder = new BehaviorTreeBuilder(this.uniqueName + "_OnClick");

            // The selector tries the Select branch first. If its not-selected condition fails, the
            // selector moves on to the UnSelect branch. That branch has no condition of its own,
            // because it is only reached when the option is already selected.
            clickBtBuilder
                .Selector("ChoiceToggleLogic")

                // ---------------------------------------------
                // 情况 A: 如果是未选中状态 -> 执行 Select
                // ---------------------------------------------
                .Sequence("Branch_Select")
                .Condition("CheckNotSelected", () => CheckIsSelectedFalse())
                .Do("UpdateState_Selected", () => HandleSelectLogic()) // 更新数据
                .Splice(GetActionSubTree(player, selectAction)) // 合并 Select 表现 (Action 里的逻辑)
                .End()

                // ---------------------------------------------
                // 情况 B: 如果是选中状态 -> 执行 UnSelect
                // ---------------------------------------------
                .Sequence("Branch_UnSelect")
                .Do("UpdateState_UnSelected", () => HandleUnSelectLogic()) // 更新数据
                .Splice(GetActionSubTree(player, unSelectAction)) // 合并 UnSelect 表现
                .End()

                .End();


            // Builds the toggle tree once and attaches it to the element passed in. For text
            // options, this is the background rectangle.
            element.onClick.Add(clickBtBuilder.Build());
        }

        /// <summary>
        /// Builds only the first Appear action. Other actions are ignored here.
        /// </summary>
        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            //appear时编译树
            ChoiceQuestionAppearAction action = actions.OfType<ChoiceQuestionAppearAction>().FirstOrDefault();
            if (action != null)
            {
                action.BuildBTNode(player, builder);
                
            }
        }

        /// <summary>
        /// Always returns a tree, so Splice never receives null. A missing action yields an empty
        /// tree.
        /// </summary>
        private BehaviorTree GetActionSubTree(IPlayer player, ObjectAction action)
        {
            if (action == null) return new BehaviorTreeBuilder("Empty").Build();

            var builder = new BehaviorTreeBuilder("Sub_" + action.GetType().Name);
            action.BuildBTNode(player, builder);
            return builder.Build();
        }

        /// <summary>
        /// "isComplete" and "isClose" attach the same tree to the completion event of every Appear
        /// and Disappear action. The command therefore runs after any of them finishes.
        /// "isSelected" and "unSelect" listen to the event that the matching action sends. Other
        /// event types are ignored and not passed to the base class.
        /// </summary>
        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd,
            string conditionCode)
        {
            if (eventType == "isComplete" || eventType == "isClose")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                foreach (var action in actions)
                {
                    if (action is ChoiceQuestionAppearAction || action is ChoiceQuestionDisappearAction)
                        player.EventDispatcher.AddEventListener($"onComplete_{this.uniqueName}_{action.id}", btree);
                }

            }
            else
            {
                ObjectAction obj = FindObjectActionById(eventType);
                if (obj != null)
                {
                    var btBuilder = new BehaviorTreeBuilder($"{this.uniqueName}_{eventType}");
                    cmd.BuildActionNode(player, this, scene, btBuilder);
                    var btree = btBuilder.Build();
                    // For example, a Select action with id a3 on option q1 makes this listen to
                    // "isSelected_q1_a3". This is the name sent at the end of
                    // ChoiceQuestionSelectAction.
                    player.EventDispatcher.AddEventListener($"{eventType}_{this.uniqueName}_{obj.id}", btree);
                }
            }
        }
        public override JsonData GetEventData()
        {
            var jsonData = new JsonData();
            // The value comes from a method that returns milliseconds, even though it is stored
            // under the key "costSec".
            jsonData["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            return jsonData;
        }
    }

    /// <summary>
    /// Shows, scales, layers and moves the option, and its "_bg" element when one exists, then
    /// sends the action's completion event.
    /// </summary>
    public class ChoiceQuestionAppearAction : ObjectAction
    {
        public int layer;
        public Vector2Int pos;

        public int scale;

        public ChoiceQuestionAppearAction(SceneObject o, IConfig config) : base(o, config)
        {
            // The base constructor must already have set obj, and the object must be a
            // SoChoiceQuestion, or this cast throws.
            var choiceQuestion = (SoChoiceQuestion)this.obj;
            // An action-level "scaleValue" overrides the object's value. Otherwise the object's
            // value is used, which itself defaults to 100.
            scale = config.ReadInt("scaleValue", choiceQuestion.scaleValue);
            layer = config.ReadInt("layer");
            pos = new Vector2Int(config.Read("coordinate").ReadInt("x"), config.Read("coordinate").ReadInt("y"));
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            var bgName = obj.uniqueName + "_bg";
            // The background is looked up when the tree is built, not when it runs. A "_bg"
            // element added to the stage later is not shown or moved by this tree.
            var bgElement = AVGStage.Instance.GetElement(bgName,false);
            bool bgExist = bgElement != null;
            
            builder
                .Sequence("Sequence.ChoiceQuestionAppear")
                .Do(new ShowAction(obj.uniqueName))
                .Do(new ScaleAction(obj.uniqueName, scale/100f))
                .Do(new SetGUIOrderAction(obj.uniqueName, layer));

            if (bgExist)
            {
                builder.Do(new ShowAction(bgName))
                .Do(new ScaleAction(bgName, scale/100f))
                .Do(new SetGUIOrderAction(bgName, layer-1))
                .Do(new MoveAction(bgName, pos));
            }
            
            // The move and completion event come last. End closes the sequence opened above.
            builder.Do(new MoveAction(obj.uniqueName, pos))
                .Do(new SendEventAction(player.EventDispatcher, $"onComplete_{obj.uniqueName}_{id}", obj.uniqueName))
                .End();
        }
    }

    /// <summary>
    /// Hides the option and its "_bg" element, if one was found at build time, then sends the
    /// completion event.
    /// </summary>
    public class ChoiceQuestionDisappearAction : ObjectAction
    {
        public ChoiceQuestionDisappearAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            var bgName = obj.uniqueName + "_bg";
            var bgElement = AVGStage.Instance.GetElement(bgName,false);
            bool bgExist = bgElement != null;
            // Opens no sequence of its own. Its steps join whatever composite node the builder
            // currently has open.
            builder
                .Do(new HideAction(obj.uniqueName));
            
            if (bgExist)
            {
                builder.Do(new HideAction(bgName));
            }
            
            builder.Do(new SendEventAction(player.EventDispatcher, $"onComplete_{obj.uniqueName}_{id}", obj.uniqueName));

        }
    }

    // --- 筛选选中 (包含移动) ---
    public class ChoiceQuestionSelectAction : ObjectAction
    {
        /// <summary>
        /// Read from config but not used when this action builds its tree.
        /// </summary>
        public int layer;
        public string typeString = "isSelected";

        public ChoiceQuestionSelectAction(SceneObject o, IConfig config) : base(o, config)
        {
            layer = config.ReadInt("layer");
        }

        /// <summary>
        /// Only logs and sends the event. The isSelected flag is set by the owning object's click
        /// tree before this subtree runs.
        /// </summary>
        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            var choiceQuestion = (SoChoiceQuestion)this.obj;

            builder
                .Sequence("Sequence.ChoiceQuestionSelect")
                .Do("UpdateState_Selected", () =>
                {
                    Debug.Log($"选择 {this.obj.id}   {this.obj.uniqueName}");
                    return BTNodeStatus.Success;
                })
                .Do(new SendEventAction(player.EventDispatcher, $"isSelected_{obj.uniqueName}_{id}",
                    obj.uniqueName))
                .End();
        }
    }

    public class ChoiceQuestionUnSelectAction : ObjectAction
    {
        public int layer;
        public string typeString = "unSelect";

        public ChoiceQuestionUnSelectAction(SceneObject o, IConfig config) : base(o, config)
        {
            layer = config.ReadInt("layer");
        }

        /// <summary>
        /// Mirrors the Select action. The flag is cleared by the click tree, and this subtree logs
        /// and sends "unSelect_{uniqueName}_{actionId}".
        /// </summary>
        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            var choiceQuestion = (SoChoiceQuestion)this.obj;

            builder
                .Sequence("Sequence.ChoiceQuestionUnSelect")
                .Do("UpdateState_Selected", () =>
                {
                    Debug.Log($"取消选择 {this.obj.id}   {this.obj.uniqueName}");
                    return BTNodeStatus.Success;
                })
                .Do(new SendEventAction(player.EventDispatcher, $"unSelect_{obj.uniqueName}_{id}",
                    obj.uniqueName))
                .End();
        }
    }
}
