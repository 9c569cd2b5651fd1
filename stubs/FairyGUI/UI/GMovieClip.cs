// Stand-in for FairyGUI's GMovieClip (the UI library is not here): an animation of a package.
namespace FairyGUI
{
    /// <summary>A UI object playing frames.</summary>
    public class GMovieClip : GObject
    {
        private readonly MovieClip _content;

        public GMovieClip()
        {
            _content = new MovieClip();
            _content.gOwner = this;
            displayObject = _content;
        }

        public bool playing
        {
            get { return _content.playing; }
            set { _content.playing = value; }
        }

        public int frame
        {
            get { return _content.frame; }
            set { _content.frame = value; }
        }
    }
}
