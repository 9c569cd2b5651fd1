// Stand-in for FairyGUI's BaseFont (the UI library is not here): the font of a text field; its line height is the font size.
namespace FairyGUI
{
    /// <summary>A font as text fields use it.</summary>
    public class BaseFont
    {
        public string name = string.Empty;

        public int GetLineHeight(int size)
        {
            return size;
        }
    }
}
