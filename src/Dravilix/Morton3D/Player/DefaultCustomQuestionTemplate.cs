/*
 * Fallback custom template used when no registered factory matches. It starts questions with the
 * default render action, and BuildAnswerFromJson returns null, so it yields no answer from JSON.
 */
using Dravilix.Morton3D.Player.Config;
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Player
{
    public class DefaultCustomQuestionTemplate : CustomQuestionTemplate
    {
        public DefaultCustomQuestionTemplate(IConfig config) : base(config)
        {
        }

        public override StageElementAction CreateAction(Question q, IPlayer player, int errorCount)
        {
            return new CustomQuestionDefaultRenderAction(q, name + "Element", player, errorCount);
        }
        
        public override IQuestionAnswer BuildAnswerFromJson(LitJson.JsonData answerJson)
        {
            return null;
        }
    }
}
