using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Shows views built at run time, such as message boxes.
    /// </summary>
    public interface IDynamicViewProxy
    {
        /// <summary>Shows a message box and gives the index of the button pressed.</summary>
        FSTask<int> ShowMsgbox(string title, string content);
    }
}
