// Stand-in for the block IDE's Hetu.IDE.UI.AnswerQuestionDialog (the block IDE is not here): the question window of a running project. Its
// display objects carry it as user data, so touches on it can be told apart.
using FairyGUI;

namespace Hetu.IDE.UI
{
    /// <summary>The question window of a running project: a component shown on the stage.</summary>
    public class AnswerQuestionDialog
    {
        public AnswerQuestionDialog(GComponent component)
        {
            this.component = component;
        }

        /// <summary>The window's component.</summary>
        public readonly GComponent component;
    }
}
