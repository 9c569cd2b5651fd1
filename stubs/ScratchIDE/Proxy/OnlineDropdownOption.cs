// Stand-in for the block IDE's online drop-down option (the block IDE is not here): one entry of a
// block drop-down whose entries come from the server.
namespace ScratchIDE.Proxy
{
    /// <summary>An entry of a server-fed block drop-down: shown text and value.</summary>
    public class OnlineDropdownOption
    {
        public string Text;
        public string Value;

        public OnlineDropdownOption(string text, string value)
        {
            Text = text;
            Value = value;
        }
    }
}
