/*
 * Defines the calculus-board scene object. The constructor reads the board's settings from config
 * and falls back to defaults for optional keys. It accepts only the Unlock, Lock and Disappear
 * actions, each of which becomes a CalculusBoardEmptyAction. Any other action type throws and
 * aborts construction of the board. BuildEvent attaches command trees to named dispatcher events
 * for four event types. BuildVar registers read-time function variables that pull counters and
 * durations from the learning proxy. The element lifecycle methods do nothing.
 */
using System;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoCalculusBoard : SceneObject
    {
        public string calculusKey;
        /// <summary>Ids of the exam questions on this board; set when an exam is entered.</summary>
        public System.Collections.Generic.List<int> questionIdList;

        public string secretKey;

        /// <summary>
        /// Defaults to 0 when the config leaves it out.
        /// </summary>
        public int checkpointId;
        /// <summary>
        /// Defaults to 1 when the config leaves it out.
        /// </summary>
        public int difficulty;
        public bool tipButton;
        public string successfulGoal;
        /// <summary>
        /// Stays null when the config has no "knowledge" key.
        /// </summary>
        public string[] knowledge;
        /// <summary>
        /// Defaults to the string "ERROR" when absent.
        /// </summary>
        public string answerStatus;
        public string passedH5Url;
        /// <summary>The answers collected on the board in a question-bank homework.</summary>
        public QuestionBank questionBank = new QuestionBank();
        /// <summary>The asset holding the board's interactions (null when the board names none).</summary>
        public string interaction;

        public SoCalculusBoard(IConfig config) : base(config)
        {


            calculusKey = config.ReadString("calculusKey");
            if (config.Has("interaction"))
            {
                interaction = config.ReadString("interaction");
            }
            checkpointId = config.ReadInt("checkpointId",0);
            if(config.Has("secretKey"))
            {
                secretKey = config.ReadString("secretKey");
            }

            tipButton = config.ReadBool("tipButton");
            answerStatus = config.ReadString("answerStatus","ERROR");
            difficulty = config.ReadInt("difficulty",1);
            if(config.Has("knowledge"))
                knowledge = config.ReadStringArray("knowledge");
            successfulGoal = config.ReadString("successfulGoal",null);
            passedH5Url = config.ReadString("passedH5Url",null);

            // Each of the three accepted action types maps to the same tracing-only action. The
            // configured type is kept only for its log line.
            actions = config.ReadArray("actions").Select(i =>
            {
                var actionType = i.ReadString("actionType");
                switch (actionType)
                {
                    case "Unlock":
                        return new CalculusBoardEmptyAction(this, i);
                    case "Lock":
                        return new CalculusBoardEmptyAction(this, i);
                    case "Disappear":
                        return new CalculusBoardEmptyAction(this, i);
                    default:
                        // A single unknown action type makes the whole board constructor throw.
                        throw new NotSupportedException("Not support action type: " + actionType);
                }
            }).ToArray();
        }

        public override void CreateElements(IPlayer player)
        {
        }
        

        public override void LoadElements()
        {
        }

        public override void UnloadElements()
        {
        }


        /// <summary>
        /// For each handled event type, builds the command's tree and registers it under a
        /// dispatcher event named by a prefix plus uniqueName. For example, "isRight" on board "b1"
        /// listens to "onCheckRight_b1". Unhandled types go to the base class.
        /// </summary>
        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            //结束条件
            if (eventType == "isComplete")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + this.uniqueName, btree);
                
            }
            else if (eventType == "isRight")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                player.EventDispatcher.AddEventListener("onCheckRight_" + this.uniqueName, btree);
            }
            else if (eventType == "calcRightCount")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                player.EventDispatcher.AddEventListener("onCheckCalcRightCount_" + this.uniqueName, btree);
            }
            else if (eventType == "calcWrongCount")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                player.EventDispatcher.AddEventListener("onCheckCalcWrongCount_" + this.uniqueName, btree);
            }
            else
            {
                // Any event type other than the four above is handled by the base class.
                base.BuildEvent(player, element, eventType, cmd, conditionCode);
            }
        }

        /// <summary>
        /// Registers function variables named "var_out_{type}_{id}_{suffix}". Each lambda is
        /// evaluated when the variable is read, not here. The player's learning proxy must be a
        /// MortonLearningProxy. Otherwise the cast yields null and reading UnitLearningInfo throws.
        /// </summary>
        public override void BuildVar(IPlayer player, Scene scene)
        {

            var learningProxy =
                player.GetLearningProxy() as MortonLearningProxy;
            var unitLearningInfo = learningProxy.UnitLearningInfo;

            // Reports the same live duration that PreCalculBoardsStayTimeVar uses for the current
            // board. Like stayTime, it takes no board id, so it reflects whichever board the proxy
            // is tracking.
            scene.NewFuncVar($"var_out_{type}_{id}_ALlStayTime", () =>
            {
                return  learningProxy.CalculateCalculusBoardDuration(true);
            });

            scene.NewFuncVar($"var_out_{type}_{id}_wrongCount", () =>
            {
                // Counters are looked up by chapter, board id and counter name. GetOrCreateSoValue
                // is called on every read.
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "wrongCount");
                return integerInfo.value;
            });
            
            scene.NewFuncVar($"var_out_{type}_{id}_calcRightCount", () =>
            {
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "calcRightCount");
                return integerInfo.value;
            });
            
            scene.NewFuncVar($"var_out_{type}_{id}_calcWrongCount", () =>
            {
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "calcWrongCount");
                return integerInfo.value;
            });
            
            scene.NewFuncVar($"var_out_{type}_{id}_stayTime", () =>
            {

                return learningProxy.CalculateCalculusBoardDuration(false);
            });
            
            scene.NewFuncVar($"var_out_{type}_{id}_isRight", () =>
            {
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "isRight");
                // Exposes the stored integer as a boolean. Any value above zero counts as right,
                // and 0 or less counts as not right.
                return integerInfo.value>0;
            });
            
            scene.NewFuncVar($"var_out_{type}_{id}_attemptCount", () =>
            {
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "attemptCount");
                return integerInfo.value;
            });
            scene.NewFuncVar($"var_out_{type}_{id}_edgeTag", () =>
            {
                var integerInfo = unitLearningInfo.GetOrCreateSoValue(learningProxy.ChapterId, id, "edgeTag");
                return integerInfo.value;
            });
            
            // Uses the node that is current at read time. This variable is registered with export
            // switched off.
            scene.NewFuncVar($"var_out_{type}_{id}_CurArrangementPreNodeNormalQuestionRightRatio", () =>
            {
                var ratio = learningProxy.CalculatePreNodeRightRate(learningProxy.CurrentNodeId);
                return ratio;
            }).SetExport(false);

            
            
            
        }
        
        
    }
}
