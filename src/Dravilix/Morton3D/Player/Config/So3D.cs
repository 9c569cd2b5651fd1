/*
 * Turns a 3D scene object's config into a question template and plays it as a behavior-tree step.
 * The constructor splits package3dUrl into base path, file name and extension for the template,
 * and builds the Open and Close actions. Open3DAction passes tree building to So3D.BuildTree,
 * which shows the template UI, waits until it reports completion, then ends the object and
 * dispatches onComplete_ plus uniqueName. BuildEvent subscribes isComplete and isClose command
 * trees to that same event.
 */
using System;
using System.IO;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using UnityEngine;

namespace Dravilix.Morton3D.Player.Config
{
    public class So3D : SceneObject
    {
        public const string TypeName = "3D";
        public const string TAG = "[So3D]";
        public readonly string package3dUrl;
        public readonly CreationMortonQuestionTemplate template;
        
        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.Type3D;

        public So3D(IConfig config) : base(config)
        {
            package3dUrl = config.ReadString("package3dUrl", "");
            // Everything up to and including the last slash becomes the base path. For
            // "a/b/model.zip" this gives "a/b/", with fileName "model" and fileExtension ".zip".
            // With no slash, LastIndexOf yields -1 and the base path is empty.
            var subjectUrl = package3dUrl.Substring(0, package3dUrl.LastIndexOf('/') + 1);
            var fileName = Path.GetFileNameWithoutExtension(package3dUrl);
            var fileExtension = Path.GetExtension(package3dUrl);

            // The template reads its download location from subjectUrl as three pieces. For a
            // plain path, httpPre, relativePath and suffix joined together give back package3dUrl.
            JsonData jsonData = new JsonData
            {
                ["customType"] = "scratch3D",
                ["title"] = name,
                ["subjectUrl"] = new()
                {
                    ["relativePath"] = fileName,
                    ["httpPre"] = subjectUrl,
                    ["suffix"] = fileExtension
                }
            };

            template = new CreationMortonQuestionTemplate(new JsonConfig(jsonData));
            template.is3DObject = true;
            
            if (config.Has("actions"))
            {
                // Each entry is mapped by its actionType. Any type other than Open or Close
                // throws, so one unknown action makes the whole object fail to construct.
                actions = config.ReadArray("actions")
                    .Select<IConfig, ObjectAction>(i => (string)i.ReadString("actionType") switch
                    {
                        "Open" => new Open3DAction(this, i),
                        "Close" => new Close3DAction(this, i),
                        var actionType => throw new NotSupportedException($"Not support action type: {actionType}")
                    })
                    .ToArray();
            }
            else
            {
                //some 3D item, may not required close action.
                actions = Array.Empty<ObjectAction>();
            }
            
        }

        public override JsonData GetEventData()
        {
            return new()
            {
                ["costSec"] = Scripts.Hotfix.TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity)
            };
        }

        public override void CreateElements(IPlayer player)
        {
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            if (eventType == "isComplete" || eventType == "isClose")
            {
                // Both event types listen on the onComplete_ event that BuildTree sends last, so
                // isComplete and isClose commands fire at the same moment. The tree name keeps the
                // event type so the two trees stay distinct.
                var treeName = uniqueName + "_" + eventType;
                var builder = new BehaviorTreeBuilder(treeName);
                cmd.BuildActionNode(player, this, scene, builder);
                BehaviorTree tree = builder.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + uniqueName, tree);
            }
            else
            {
                base.BuildEvent(player, element, eventType, cmd, conditionCode);
            }
        }
        
        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence()
                .Do(new BeginAction(player, this))
                .Do("Start3D", () =>
                {
                    template.ShowQuestionUI();
                    return BTNodeStatus.Succeed;
                })
                .Do("Wait3D", () =>
                {
                
                    // Returning Running keeps the tree on this step at each tick until the
                    // template sets isCompleted. After that, isSuccess picks Succeed or Failed.
                    if (!template.isCompleted)
                    { 
                        return BTNodeStatus.Running;
                    }

                    if (template.isSuccess) return BTNodeStatus.Succeed;

                    return BTNodeStatus.Failed;
                })
                .Do(new EndAction(player, this))
                .Do(new SendEventAction(player.EventDispatcher, "onComplete_" + uniqueName, uniqueName))
                .End();
        }
        
    }

    public class Open3DAction : ObjectAction
    {
        public Open3DAction(SceneObject o, IConfig config) : base(o, config)
        { }

        public override void BuildBTNode(IPlayer player,BehaviorTreeBuilder builder)
        {
            // A target that is not a So3D only logs and adds no node to the builder.
            if (obj is So3D so3D)
            {
                so3D.BuildTree(player, builder);
            }
            else
            {
                Debug.Log("[So3D]action target is not 3d object, it can not be true!");
            }
        }

        public override bool IsImmediately()
        {
            // Not immediate, because the tree built for Open waits in Wait3D until the template
            // completes.
            return false;
        }
    }
    
    public class Close3DAction : ObjectAction
    {
        public Close3DAction(SceneObject o, IConfig config) : base(o, config)
        { }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Close adds a sequence with a single logging step that succeeds. A configured Close
            // action is therefore accepted but leaves the 3D UI as it is.
            builder.Sequence("Close3D");
            builder.Do("Log", () =>
            {
                Debug.Log("[So3D]Close action is not supported!");
                return BTNodeStatus.Succeed;
            });
            builder.End();
        }
    }
}
