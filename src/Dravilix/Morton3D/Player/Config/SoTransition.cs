/*
 * Describes a full-screen transition scene object and plays it on the stage. The constructor
 * parses a transition kind (colour, image, video or Spine), its matching colour or resource, and a
 * duration, caption, mask flag and optional sound. CreateElements adds a centred caption and,
 * depending on the kind, a full-screen background and/or a centred image or Spine element, naming
 * them from the object's unique name with "_text", "_bg" and "_image" suffixes. LoadElements and
 * UnloadElements load and release the "_image" element and the sound reference, while BuildTree
 * emits a sequence that shows these elements, waits, hides them and fires an "onComplete_" event
 * that BuildEvent's "isComplete" handlers listen for.
 */
using System;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// 过渡SceneObject
    /// </summary>
    public class SoTransition : SceneObject
    {
        public enum Type
        {
            Color,
            Image,
            Video,
            Spine
        }

        public Type transitionType;
        public float duration;
        public string description;
        public bool mask;
        public Color color;
        public string animation;

        public OnlineRes audioRes;
        public OnlineRes mainRes;

        public SoTransition(IConfig config) : base(config)
        {
            var typestr = config.ReadString("transitionType");
            // The match is exact and case-sensitive; any other string throws
            // ArgumentOutOfRangeException, so construction stops on an unknown kind.
            transitionType = typestr switch
            {
                "Color" => Type.Color,
                "Image" => Type.Image,
                "Video" => Type.Video,
                "Spine" => Type.Spine,
                _ => throw new ArgumentOutOfRangeException(),
            };
            duration = config.ReadSingle("duration", 1);
            // A zero or negative duration is replaced by 1, the same value used when the key is
            // missing; for example, -2 becomes 1.
            if (duration <= 0)
            {
                duration = 1;
            }
            description = config.ReadString("description", "");
            mask = config.ReadBool("masking", false);
            if (config.Has("audioUrl"))
            {
                // The audio resource exists only when "audioUrl" is present, and the null checks
                // in LoadElements, UnloadElements and BuildTree depend on that.
                audioRes = new OnlineRes(config.Read("audioUrl"), true);
            }
            // Only the key for the chosen kind is read, so a colour transition leaves mainRes null
            // and an image, video or Spine transition leaves color at its default.
            switch (transitionType)
            {
                case Type.Color:
                    ColorUtility.TryParseHtmlString(config.ReadString("color"), out Color c);
                    color = c;
                    break;
                case Type.Image:
                    mainRes = new OnlineRes(config.Read("imageUrl"), false);
                    break;
                case Type.Video:
                    mainRes = new OnlineRes(config.Read("videoUrl"), false);
                    break;
                case Type.Spine:
                    mainRes = new OnlineRes(config.Read("spineUrl"), false);
                    animation = config.ReadString("animationsKey");
                    break;
            }
        }

        public override void CreateElements(IPlayer player)
        {
            // The caption is created for every kind, with auto-size off, a fixed 800 by 150 box,
            // and a centred position.
            Dravilix.Morton3D.Runtime.TextElement textElement = new Dravilix.Morton3D.Runtime.TextElement(description, 40, Color.white)
            {
                id = id,
                name = uniqueName + "_text",
            };
            textElement.SetAutoSize(false);
            textElement.SetSize(800f, 150f);
            textElement.Center();

            player.AddElementToStage(textElement);

            switch (transitionType)
            {
                case Type.Color:
                    // The colour background uses the configured colour for both colour arguments,
                    // then is made full-screen and scaled by 1.5.
                    Dravilix.Morton3D.Runtime.RectShapeElement rect = new Dravilix.Morton3D.Runtime.RectShapeElement(100, 100, 0, this.color, this.color, 0, 0, 0, 0)
                    {
                        id = id,
                        name = uniqueName + "_bg",
                    };
                    rect.MakeFullScreen(false);
                    rect.SetScale(1.5f);
                    player.AddElementToStage(rect);
                    break;
                case Type.Image:
                case Type.Spine:
                    // The black "_bg" backdrop exists only when masking is on, which matches
                    // BuildTree showing "_bg" only when mask is set or the kind is Color.
                    if (mask)
                    {
                        Dravilix.Morton3D.Runtime.RectShapeElement backRect = new Dravilix.Morton3D.Runtime.RectShapeElement(100, 100, 0, Color.black, Color.black, 0, 0, 0, 0)
                        {
                            id = id,
                            name = uniqueName + "_bg",
                        };
                        backRect.MakeFullScreen(false);
                        player.AddElementToStage(backRect);
                    }
                    Dravilix.Morton3D.Runtime.GUIElement element;
                    if (transitionType == Type.Image)
                    {
                        element = new Dravilix.Morton3D.Runtime.ImageElement(mainRes.GetResourcePath(), false)
                        {
                            id = id,
                            name = uniqueName + "_image",
                        };
                    }
                    else
                    {
                        element = new Dravilix.Morton3D.Runtime.SpineElement(mainRes.GetResourcePath())
                        {
                            id = id,
                            name = uniqueName + "_image",
                        };
                    }
                    element.Center();
                    player.AddElementToStage(element);
                    // Moves the caption vertically relative to the element: if the element's Y is
                    // 300 with height 400 and the caption's height is 150, the caption's Y becomes
                    // 300 + (150 + 400) / 2 = 575.
                    textElement.SetXY(textElement.X, element.Y + (textElement.Height + element.Height) / 2);
                    break;
                // A video transition lands here, logs the message, and ends up with only the
                // caption element on the stage.
                default:
                    Dravilix.Morton3D.Runtime.MortonLog.Info("SoTransition.CreateElements error. unsupport type {0}", transitionType);
                    break;
            }
        }

        public override void LoadElements()
        {
            // The lookup finds nothing for colour and video transitions, which have no "_image"
            // element, so the load is skipped.
            Dravilix.Morton3D.Runtime.GUIElement element = Dravilix.Morton3D.Runtime.AVGStage.Instance.GetElement(uniqueName + "_image", false) as Dravilix.Morton3D.Runtime.GUIElement;
            if (null != element)
            {
                element.Load();
            }
            // The audio reference is taken here and released in UnloadElements, so the two calls
            // must stay paired.
            audioRes?.AddRef();
        }

        public override void UnloadElements()
        {
            Dravilix.Morton3D.Runtime.GUIElement element = Dravilix.Morton3D.Runtime.AVGStage.Instance.GetElement(uniqueName + "_image", false) as Dravilix.Morton3D.Runtime.GUIElement;
            if (null != element)
            {
                element.Unload();
            }
            audioRes?.ReleaseRef();
        }

        public void BuildTree(IPlayer player, BehaviorTreeBuilder builder)
        {
            // Video builds no nodes at all, so no "onComplete_" event is ever sent for it; the
            // return comes before Sequence, so no open sequence is left unmatched.
            if (transitionType == Type.Video)
            {
                Dravilix.Morton3D.Runtime.MortonLog.Info("SoTransition.BuildTree error. unsupport type {0}", transitionType);
                return;
            }
            // The same order value, 1000, is given to every element this sequence shows.
            int zorder = 1000;
            builder.Sequence("Sequence." + uniqueName);
            if (null != audioRes)
            {
                // The sound is loaded before it is played within the same sequence.
                builder.Do(new Dravilix.Morton3D.Runtime.LoadSoundAction(audioRes.GetResourcePath()));
                builder.Do(new Dravilix.Morton3D.Runtime.PlaySoundAction(audioRes.GetResourcePath(), AudioChannel.Effect, false));
            }

            float animTime = 0.5f;

            if (this.mask || transitionType == Type.Color)
            {
                // show bg
                builder.Do(new Dravilix.Morton3D.Runtime.SetGUIOrderAction(uniqueName + "_bg", zorder))
                    .Do(new Dravilix.Morton3D.Runtime.ShowAction(uniqueName + "_bg", animTime));
            }

            if (transitionType != Type.Color)
            {
                // show image/spine
                builder.Do(new Dravilix.Morton3D.Runtime.ShowAction(uniqueName + "_image", animTime))
                    .Do(new Dravilix.Morton3D.Runtime.SetGUIOrderAction(uniqueName + "_image", zorder));
            }

            if (transitionType == Type.Spine)
            {
                // The Spine animation starts before the caption appears and is stopped after the
                // delay.
                builder.Do(new Dravilix.Morton3D.Runtime.PlayAction(uniqueName + "_image", animation, true, 1.0f));
            }

            // show text
            builder.Do(new Dravilix.Morton3D.Runtime.ShowAction(uniqueName + "_text", animTime))
                .Do(new Dravilix.Morton3D.Runtime.SetGUIOrderAction(uniqueName + "_text", zorder));

            // delay
            builder.Do(new Dravilix.Morton3D.Runtime.DelayAction(this.duration));

            if (transitionType == Type.Spine)
            {
                builder.Do(new Dravilix.Morton3D.Runtime.StopAction(uniqueName + "_image"));
            }

            // The elements are hidden in the order image, background, then caption, each over the
            // same 0.5 animation time used to show them.
            if (transitionType != Type.Color)
            {
                builder.Do(new Dravilix.Morton3D.Runtime.HideAction(uniqueName + "_image", animTime));
            }

            if (this.mask || transitionType == Type.Color)
            {
                builder.Do(new Dravilix.Morton3D.Runtime.HideAction(uniqueName + "_bg", animTime));
            }

            builder.Do(new Dravilix.Morton3D.Runtime.HideAction(uniqueName + "_text", animTime));

            // The event name must match the listener that BuildEvent registers; it is sent only
            // after every hide step has run.
            builder.Do(new Dravilix.Morton3D.Runtime.SendEventAction(player.EventDispatcher, "onComplete_" + uniqueName, uniqueName));

            // This closes the sequence opened by Sequence earlier in this method.
            builder.End();
        }

        public override void BuildEvent(IPlayer player, Dravilix.Morton3D.Runtime.GUIElement element, string eventType, SceneCommand cmd, string conditionCode)
        {
            if (eventType == "isComplete")
            {
                // An "isComplete" event compiles the command into its own tree and registers it
                // against this object's completion event, and every other event type goes to the
                // base class.
                string treename = uniqueName + "_" + eventType;
                var builder = new BehaviorTreeBuilder(treename);
                cmd.BuildActionNode(player, this, scene, builder);
                var bt = builder.Build();
                // Each call adds another listener, so several "isComplete" commands all run when
                // the event fires.
                player.EventDispatcher.AddEventListener("onComplete_" + uniqueName, bt);
                return;
            }
            base.BuildEvent(player, element, eventType, cmd, conditionCode);
        }
    }

}
