using System;

namespace Scripts.Hotfix
{
    /// <summary>
    /// What the prompt popup shows: a title and a text.
    /// </summary>
    public class PopupPromptWindowArg
    {
        public string Title;
        public string Content;

        public PopupPromptWindowArg(string title, string content)
        {
            Title = title;
            Content = content;
        }
    }
}
