// Stand-in for FairyGUI's MovieClip display node (the UI library is not here): frames that play (nothing is drawn).
namespace FairyGUI
{
    /// <summary>The display node of a movie clip.</summary>
    public class MovieClip : Image
    {
        public bool playing = true;
        public int frame;
    }
}
