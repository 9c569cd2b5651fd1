/*
 * Defines the image variant of a choice option. It builds an image element from "imageUrl" and
 * attaches the toggle click tree to it. The image is centred on its pivot, and its name matches
 * the name the actions target. Its init tree runs every default action inside one sequence.
 */
using Dravilix.Morton3D.Runtime;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoChoiceQuestionImage : SoChoiceQuestion
    {
        public readonly OnlineRes res;

        public SoChoiceQuestionImage(IConfig config) : base(config)
        {
            // Without "imageUrl", res stays null and no element is created.
            if (config.Has("imageUrl"))
                res = new OnlineRes(config.ReadString("imageUrl"));
        }

        public override void CreateElements(IPlayer player)
        {
            if (res != null)
            {
                // The element is named after uniqueName, because the Appear and Disappear actions
                // address it by that name.
                var img = new ImageElement(res.GetResourcePath())
                {
                    name = uniqueName,
                    id = id
                };
                img.go.pivot = new UnityEngine.Vector2(0.5f, 0.5f);

                AddClickEvent(player, img);
                player.AddElementToStage(img);
            }
        }


        /// <summary>
        /// Wraps all default actions in one sequence so they run in config order.
        /// </summary>
        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequeue.ChoiceQuestionImage");
            foreach (var action in actions)
            {
                if (action.isDefault)
                {
                    action.BuildBTNode(player, builder);
                }
            }
            
            builder.End();
        }

        public override void LoadElements()
        {
            base.LoadElements();
        }

        public override void UnloadElements()
        {
            base.UnloadElements();
        }
    }
}
