/*
 * Python question render action with no behavior of its own; its constructor passes question,
 * name, player and error count straight to CodeQuestionRenderAction.
 */
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using UnityEngine.UI;
using Scripts.Hotfix;
using static Scripts.Hotfix.Hardware.DravilixAI;
using VeryFS.Utilities.Async;

namespace Dravilix.Morton3D.Player
{
    public class PythonQuestionDefaultRenderAction : CodeQuestionRenderAction
    {
        public PythonQuestionDefaultRenderAction(Question question, string name, IPlayer player, int errorCount) : base(
            question, name, player, errorCount)
        {
        }
    }
}
