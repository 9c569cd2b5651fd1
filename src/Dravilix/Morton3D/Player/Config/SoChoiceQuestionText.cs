/*
 * Defines the text variant of a choice option. It creates a text element and, behind it, a white
 * rectangle named uniqueName + "_bg". The rectangle is 20 units larger in each dimension and sits
 * at the same position. Because of that name, the base class's Appear and Disappear actions move,
 * show and hide the rectangle along with the text. Clicks are attached to the rectangle.
 */
using Dravilix.Morton3D.Runtime;
using LitJson;
using UnityEngine;
using VeryFS.BehaviorTree.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Dravilix.Morton3D.Player.Config
{
    public class SoChoiceQuestionText : SoChoiceQuestion
    {
        public string content;
        public Color color;
        public int fontSize;

        public SoChoiceQuestionText(IConfig config) : base(config)
        {
            fontSize = config.ReadInt("fontSize");
            content = config.ReadString("content");
            ColorUtility.TryParseHtmlString(config.ReadString("rgb"), out color);
        }


        public override void CreateElements(IPlayer player)
        {
            var text = new TextElement(content, fontSize, color)
            {
                id = id,
                name = uniqueName
            };
            // When the text has no game object, neither the text nor the background is added, and
            // no click handler is attached.
            if (text.go != null)
            {
                var bg = new RectShapeElement(text.go.width + 20, text.go.height + 20, 0, Color.white, Color.clear, 0,
                    0, 0, 0)
                {
                    id = id + 1000,
                    name = uniqueName + "_bg"
                };
                bg.XY = text.XY;
                player.AddElementToStage(bg);
                player.AddElementToStage(text);
                // The click goes on the background. It covers the text plus a 10-unit margin on
                // each side, so clicks near the text also toggle the option.
                AddClickEvent(player, bg);
            }
        }

        public override void BuildTreeForInit(IPlayer player, BehaviorTreeBuilder builder)
        {
            builder.Sequence("Sequeue.ChoiceQuestionText");
            // Shows both elements with a 0 argument before the default actions run. The background
            // element must exist, and it does because CreateElements adds it.
            builder.Do(new ShowAction(uniqueName + "_bg", 0f));
            builder.Do(new ShowAction(uniqueName, 0f));
            foreach (var action in actions)
            {
                if (action.isDefault)
                {
                    action.BuildBTNode(player, builder);
                }
            }
            builder.End();
        }
    }
}
