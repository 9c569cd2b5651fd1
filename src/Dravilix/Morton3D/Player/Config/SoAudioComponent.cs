/*
 * Drives an audio scene object through the stage and behavior trees. CreateElements puts an
 * AudioElement named uniqueName on stage, and its playback end dispatches onComplete_ plus
 * uniqueName. BuildTree loads the sound and plays that element; if the element is missing or
 * playing throws, it dispatches the same event itself, so listeners are not left waiting.
 * BuildEvent subscribes isComplete and isClose trees to that event, and Stop action trees to the
 * onStop event that ObjectStopAction sends. LoadElements and UnloadElements hold and release a
 * reference on the audio resource.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Runtime;
using LitJson;
using Scripts.Hotfix;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;
using UnityEngine;

namespace Dravilix.Morton3D.Player.Config
{
    using ActionSetup = Func<bool>;
    public class SoAudioComponent : SceneObject
    {
        public OnlineRes audioRes;
        private ISoundInstance _sound = null;

        public SoAudioComponent(IConfig config) : base(config)
        {
            audioRes = new OnlineRes(config.Read("audioUrl"), true);
            if (config.Has("actions"))
            {
                var As = config.ReadArray("actions");
                List<ObjectAction> list = new List<ObjectAction>();
                foreach (var i in As)
                {
                    string actionType = i.ReadString("actionType");
                    ObjectAction objectAction = null;
                    // Only Stop creates an action. Play and Open are accepted but add nothing, and
                    // other types are logged and skipped rather than rejected.
                    switch (actionType)
                    {
                        case "Stop":
                            {
                                objectAction = new ObjectStopAction(this, i);
                                break;
                            }
                        case "Play":
                            {
                                break;
                            }
                        case "Open":
                            {
                                break;
                            }
                        default:
                            {
                                HotLog.Debug($"[SoAudioComponent]Not supported action type=>{actionType}");
                                break;
                            }
                    }
                    if (objectAction != null)
                    {
                        list.Add(objectAction);
                    }
                }
                actions = list.ToArray();
            }
        }

        public override void CreateElements(IPlayer player)
        {
            if (audioRes != null)
            {
                var e = new AudioElement(audioRes.GetResourcePath(),AudioChannel.B){name = uniqueName,id = id};
                // The end-of-playback callback is the normal source of the completion event that
                // BuildEvent listeners wait on.
                e.PlayEndCallback = () =>
                {
                    player.EventDispatcher.DispatchEvent("onComplete_" + uniqueName, this, uniqueName);
                };

                player.AddElementToStage(e);
            }
            else
            {
                MortonLog.Trace("[SoAudioComponent]CreateElements with null audioRes");
            }
        }

        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence();
            builder.Do(new LoadSoundAction(audioRes.GetResourcePath()));
            builder.Do("AudioComponent.Play", () =>
            {
                try
                {
                    // The lookup relies on CreateElements having staged an element under
                    // uniqueName.
                    var element = AVGStage.Instance.GetElement(uniqueName) as IPlayable;
                    if (element == null)
                    {
                        MortonLog.Trace($"[SoAudioComponent]{uniqueName} Play with element not found");
                        //添加一层保险，不论什么错误都不能影响主流程
                        player.EventDispatcher.DispatchEvent("onComplete_" + uniqueName, this, uniqueName);
                        return BTNodeStatus.Succeed;
                    }
                    
                    MortonLog.Trace($"[SoAudioComponent]{uniqueName} Play");
                    element.Play(audioRes.GetResourcePath(), false);
                    return BTNodeStatus.Succeed;
                }
                catch (Exception e)
                {
                    MortonLog.Trace("[SoAudioComponent] error=>" + e);
                    //添加一层保险，不论什么错误都不能影响主流程
                    player.EventDispatcher.DispatchEvent("onComplete_" + uniqueName, this, uniqueName);
                    return BTNodeStatus.Succeed;
                }
            });
            builder.End();
        }

        public override void BuildEvent(IPlayer player, GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            if (eventType == "isComplete" || eventType=="isClose")
            {
                var treeName = uniqueName + "_" + eventType;
                var builder = new BehaviorTreeBuilder(treeName);
                cmd.BuildActionNode(player, this, scene, builder);
                BehaviorTree tree = builder.Build();
                player.EventDispatcher.AddEventListener("onComplete_" + uniqueName, tree);
            }
            else
            {
                ObjectAction action = FindActionByEventType(eventType);
                // A Stop action's listener is keyed by both the object and the action id. For
                // object bell and action s1 the key is onStop_bell_s1, matching the event that
                // ObjectStopAction with that id sends after stopping.
                if(action is ObjectStopAction stopAction){
                    var treeName = uniqueName + "_" + eventType;
                    var builder = new BehaviorTreeBuilder(treeName);
                    cmd.BuildActionNode(player, this, scene, builder);
                    BehaviorTree tree = builder.Build();
                    player.EventDispatcher.AddEventListener($"onStop_{uniqueName}_{stopAction.id}", tree);          
                }
                else{
                    base.BuildEvent(player, element, eventType, cmd, conditionCode);
                }
            }

        }

        public override void LoadElements()
        {
            base.LoadElements();
            // Base elements load before the reference is taken, and UnloadElements releases it
            // before unloading the base, so the two stay mirrored.
            audioRes?.AddRef();
        }
        public override void UnloadElements()
        {
            audioRes?.ReleaseRef();
            base.UnloadElements();
        }
    }

    public class ObjectStopAction : ObjectAction{
        public ObjectStopAction(SceneObject o, IConfig config) : base(o, config)
        {
        }

        public override void BuildBTNode(IPlayer player, BehaviorTreeBuilder builder)
        {

            builder.Sequence()
                .Condition("", () =>
                {
                    // When the element is missing or not playing, the condition is false. The stop
                    // and its onStop event are then not reached, and no Stop listener fires.
                    var stage = AVGStage.Instance;
                    var el = stage.GetElement(obj.uniqueName) as IPlayable;
                    if (el == null)
                        return false;
                    return el.IsPlaying; 
                })
                .Do(new StopAction(obj.uniqueName))
                .Do(new SendEventAction(player.EventDispatcher, $"onStop_{obj.uniqueName}_{id}", obj.uniqueName))
                .End();
        }
    }
}
