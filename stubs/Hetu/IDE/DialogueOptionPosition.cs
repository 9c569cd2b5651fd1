// Stand-in for the block IDE's Hetu.IDE.DialogueOptionPosition (the block IDE is not here): where
// a dialogue's answer options sit.
namespace Hetu.IDE
{
    /// <summary>Where a dialogue's answer options sit.</summary>
    public enum DialogueOptionPosition
    {
        Default,
        TopAlign,
        BottomAlign,
    }
}
