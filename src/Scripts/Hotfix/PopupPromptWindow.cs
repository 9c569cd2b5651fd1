using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The prompt popup opened with a <see cref="PopupPromptWindowArg"/>.
    /// </summary>
    public class PopupPromptWindow : ShownWindow
    {
        /// <summary>What the popup shows.</summary>
        public PopupPromptWindowArg Arg { get; private set; }

        public PopupPromptWindow(string viewName, PopupPromptWindowArg arg) : base(viewName)
        {
            Arg = arg;
        }
    }
}
