// Stand-in for the block IDE's Hetu.IDE.DialogueStyle (the block IDE is not here): how a dialogue
// window is drawn.
namespace Hetu.IDE
{
    /// <summary>How a dialogue window is drawn.</summary>
    public enum DialogueStyle
    {
        Default,
        RemoveBg,
        NoInputView,
        RemoveBg_NoInputView,
    }
}
