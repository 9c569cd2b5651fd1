/*
 * Parses one line of a conversation from an IConfig into public fields: speaker name, text, mask
 * flag, head position, animation key, and optional audio and head-image resources.
 * DialogueGroupCloseAction turns a close action on a scene object into a behavior tree node that
 * closes the dialogue for that object's id.
 */
using System;

namespace Dravilix.Morton3D.Player.Config
{
    public class Dialogue
    {
        public enum HeadPosType
        {
            Left,
            Middle,
            Right
        }

        //对话id
        public int id;
        //角色名称
        public string name;
        //文本框遮罩开关
        public bool mask;
        //对话文本
        public string text;
        //头像位置
        public HeadPosType headPos;
        //对话动画名称
        public string animation;
        //音频路径
        public OnlineRes audioRes;
        //头像路径
        public OnlineRes headRes;

        public Dialogue(IConfig config)
        {
            id = config.ReadInt("dialogueId");
            // When the avatarName key is absent, name stays null rather than an empty string.
            name = config.Has("avatarName") ? config.ReadString("avatarName") : null;
            // headRes is built only when picUrl exists, so callers must allow for it being null.
            if (config.Has("picUrl"))
            {
                headRes = new OnlineRes(config.Read("picUrl"));
            }
            mask =  config.ReadBool("masking",false);
            text = config.ReadString("text", "");
            var pos = config.ReadString("headPosition");
            // headPosition must match one of the three exact, case-sensitive strings; any other
            // value throws ArgumentOutOfRangeException and the whole Dialogue fails to build.
            switch (pos)
            {
                case "Left":
                    headPos = HeadPosType.Left;
                    break;
                case "Right":
                    headPos = HeadPosType.Right;
                    break;
                case "Middle":
                    headPos = HeadPosType.Middle;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            animation = config.ReadString("animationsKey");
            // audioRes stays null without audioUrl; unlike headRes, it is created through
            // BuildOnlineRes with true.
            if (config.Has("audioUrl"))
            {
                audioRes = OnlineRes.BuildOnlineRes(config.Read("audioUrl"), true);
            }
        }
    }
    
    public class DialogueGroupCloseAction : ObjectAction
    {
        public DialogueGroupCloseAction(SceneObject o, IConfig config) : base(o, config)
        {

        }

        public override void BuildBTNode(IPlayer player,VeryFS.BehaviorTree.Runtime.BehaviorTreeBuilder builder)
        {
            // The close node is keyed by the owning object's id, not by a dialogue id.
            builder.Do(new Dravilix.Morton3D.Runtime.DialogueCloseAction(obj.id));
        }
    }
}
