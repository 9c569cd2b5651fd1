// Stand-in for the block IDE's Hetu.IDE.UI.DialogueUI (the block IDE is not here): the dialogue window of a running project. Its
// display objects carry it as user data, so touches on it can be told apart.
using FairyGUI;

namespace Hetu.IDE.UI
{
    /// <summary>The dialogue window of a running project: a component shown on the stage.</summary>
    public class DialogueUI
    {
        public DialogueUI(GComponent component)
        {
            this.component = component;
        }

        /// <summary>The window's component.</summary>
        public readonly GComponent component;
    }
}
