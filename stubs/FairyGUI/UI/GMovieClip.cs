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

        public EventListener onPlayEnd { get { return _content.onPlayEnd; } }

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

        public float timeScale
        {
            get { return _content.timeScale; }
            set { _content.timeScale = value; }
        }

        public UnityEngine.Color color
        {
            get { return _content.color; }
            set { _content.color = value; }
        }

        public void Rewind()
        {
            _content.Rewind();
        }

        public void SetPlaySettings(int start, int end, int times, int endAt)
        {
            _content.SetPlaySettings(start, end, times, endAt);
        }
    }
}
