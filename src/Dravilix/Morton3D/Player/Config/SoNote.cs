/*
 * SoNote reads a trigger count and turns each "actions" entry into a NoteAppearAction or a
 * NoteDisappearAction. Neither action class adds anything to ObjectAction beyond passing its
 * arguments to the base constructor.
 */
using System;
using System.Linq;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoNote : SceneObject
    {
        public int triggerTimes;
        public SoNote(IConfig config) : base(config)
        {
            // triggerTimes is read with no default, unlike the optional keys in other scene
            // objects.
            triggerTimes = config.ReadInt("triggerTimes");

            // An actionType other than "Appear" or "Disappear" throws NotSupportedException and
            // stops construction.
            actions = config.ReadArray("actions")
                .Select<IConfig, ObjectAction>((i) =>
                {
                    var actionType = i.ReadString("actionType");
                    switch (actionType)
                    {
                        case "Appear":
                            return new NoteAppearAction(this, i);
                        case "Disappear":
                            return new NoteDisappearAction(this, i);
                        default:
                            throw new NotSupportedException("Not support action type: " + actionType);
                    }
                }).ToArray();
        }
    }
    public class NoteDisappearAction : ObjectAction
    {
        public NoteDisappearAction(SceneObject o,IConfig config):base(o,config)
        {
            
        }
    }
    public class NoteAppearAction : ObjectAction
    {
        public NoteAppearAction(SceneObject o,IConfig config):base(o,config)
        {
            
        }
    }
}
