// Stand-in for the block IDE's Hetu.IDE.DialogueStyleConfig (the block IDE is not here): one named
// dialogue window style.
namespace Hetu.IDE
{
    /// <summary>A named dialogue window style.</summary>
    public class DialogueStyleConfig
    {
        /// <summary>The name scripts choose the style by.</summary>
        public string name;

        /// <summary>The index of the window layout used.</summary>
        public int styleIndex;

        /// <summary>Delay in seconds between the items' appearing.</summary>
        public float itemAnimDelay;

        public DialogueStyle style = DialogueStyle.Default;

        /// <summary>Whether option buttons grow to fit their text.</summary>
        public bool adjustOptionHeight;

        public DialogueOptionPosition optionPosition = DialogueOptionPosition.Default;
    }
}
