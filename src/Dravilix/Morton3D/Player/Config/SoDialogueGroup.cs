/*
 * Defines a scene object that plays a group of dialogues in order. The constructor reads the
 * dialogues and accepts only the "Close" action. Load and unload add and release one reference on
 * each dialogue's audio, and must be paired. BuildTree builds one sequence made of a begin step,
 * analytics notifications, a load-sound and say step for each dialogue, end and eye-protection
 * steps, and finally the "onComplete_{uniqueName}" event. BuildEvent subscribes completion
 * commands to that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoDialogueGroup : SceneObject
    {
        public bool stayEnd;
        public readonly Dialogue[] dialogues;

        public SoDialogueGroup(IConfig config) : base(config)
        {
            stayEnd = config.ReadBool("isStayEnd");

            dialogues = config.ReadArray("dialogues").Select(i =>
            {
                var dialogue = new Dialogue(i);
                return dialogue;
            }).ToArray();

            // "Close" is the only accepted action type. Any other type throws during construction.
            actions = config.ReadArray("actions").Select(i =>
            {
                var actionType = i.ReadString("actionType");
                return actionType switch
                {
                    "Close" => new DialogueGroupCloseAction(this, i),
                    _ => throw new NotSupportedException("Not support action type: " + actionType),
                };
            }).ToArray();
        }

        public override EventBuilder.MortonObjectType SourceType => EventBuilder.MortonObjectType.Dialog;

        public override void CreateElements(IPlayer player)
        {
        }

        public override void LoadElements()
        {
            foreach (var dialogue in dialogues)
            {
                // Dialogues without audio are skipped. Each AddRef here is matched by one
                // ReleaseRef in UnloadElements.
                dialogue.audioRes?.AddRef();
            }
        }

        public override void UnloadElements()
        {
            foreach (var dialogue in dialogues)
            {
                dialogue.audioRes?.ReleaseRef();
            }
        }
        
        
        /// <summary>
        /// Only groups flagged as default are played from the init tree. Others must be built
        /// through BuildTree.
        /// </summary>
        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            if (isDefault)
            {
                BuildTree(player,  builder);
            }
        }
        
        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequence");
            // The lambda runs when the tree executes, not while it is being built. It asks the
            // video player, if there is one, to cache the next video and then sends a click
            // notification for the group.
            builder.Do(new BeginAction(player, this)).Do("", () =>
            {
                player.VideoPlayerStreaming?.TryCacheNextVideo(this);

                Dictionary<string, object> properties = new Dictionary<string, object>();
                properties["page_name"] = "课程页面";
                properties["refer_name"] = "章节选择页面";
                properties["block_name"] = "课程对白";
                properties["element_name"] = "对白组";
                VeryFacade.Instance.SendNotification("element_click", properties);
                return BTNodeStatus.Success;
            });
            // index marks the last dialogue for SayAction. With 3 dialogues, only index 2 passes
            // true.
            int index = -1;
            foreach (var dialogue in dialogues)
            {
                index++;
                // Each loop iteration gets its own dialogue variable, so every lambda reports its
                // own dialogue's name.
                builder.Do("", () =>
                {
                    Dictionary<string, object> properties = new Dictionary<string, object>();
                    properties["page_name"] = "课程页面";
                    properties["refer_name"] = "章节选择页面";
                    properties["block_name"] = "课程对白";
                    properties["element_name"] = dialogue.name;
                    VeryFacade.Instance.SendNotification("element_show", properties);
                    return BTNodeStatus.Success;
                });
            
                // Receives a null path when the dialogue has no audio.
                builder.Do(new LoadSoundAction(dialogue.audioRes?.GetResourcePath()));
                builder.Do(new SayAction(dialogue.name, dialogue.text, dialogue.headRes?.GetResourcePath(),
                    (int)dialogue.headPos, dialogue.audioRes?.GetResourcePath(), id,
                    dialogue.mask, index == dialogues.Length - 1));
            }

            builder.Do(new EndAction(player, this, false));
            builder.Do(new EyeProtectionAction(player, this));
            //结束条件事件
            builder.Do(new SendEventAction(player.EventDispatcher, "onComplete_" + uniqueName, uniqueName));
            builder.End();
        }

        /// <summary>
        /// "isComplete" and "isClose" share one trigger, the completion event sent at the end of
        /// BuildTree. Other types go to the base class.
        /// </summary>
        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd,
            string conditionCode)
        {
            //结束条件
            if (eventType == "isComplete" || eventType == "isClose")
            {
                var btBuilder = new BehaviorTreeBuilder(this.uniqueName + "_" + eventType);
                cmd.BuildActionNode(player, this, scene, btBuilder);
                var btree = btBuilder.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + this.uniqueName, btree);
            }
            else
                base.BuildEvent(player, element,  eventType, cmd,conditionCode);
        }
        /// <summary>
        /// Reports the active time since StartTimeActivity under "costSec", in the same way as
        /// SoChoiceQuestion.
        /// </summary>
        public override JsonData GetEventData()
        {
            var jsonData = new JsonData();
            jsonData["costSec"] = TimeUtil.GetActiveTimeCostMillisecond(StartTimeActivity);
            return jsonData;
        }
    }
}
