// Stand-in for FairyGUI's Emoji (the UI library is not here): a picture that a text shows for a code.
namespace FairyGUI
{
    /// <summary>A picture shown in text in place of a character code.</summary>
    public class Emoji
    {
        public string url;
        public int width;
        public int height;

        public Emoji(string url, int width, int height)
        {
            this.url = url;
            this.width = width;
            this.height = height;
        }

        public Emoji(string url)
        {
            this.url = url;
        }
    }
}
