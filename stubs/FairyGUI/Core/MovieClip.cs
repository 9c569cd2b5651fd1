// Stand-in for FairyGUI's MovieClip display node (the UI library is not here): frames that play (nothing is drawn).
namespace FairyGUI
{
    /// <summary>The display node of a movie clip.</summary>
    public class MovieClip : Image
    {
        public bool playing = true;
        public int frame;
        public float timeScale = 1;
        public float interval;
        public bool swing;

        public EventListener onPlayEnd { get { return GetListener("onPlayEnd"); } }

        public void SetPlaySettings()
        {
            SetPlaySettings(0, -1, 0, -1);
        }

        public void SetPlaySettings(int start, int end, int times, int endAt)
        {
            frame = start;
            playing = true;
        }

        public void Rewind()
        {
            frame = 0;
        }

        public void Advance(float time)
        {
        }
    }
}
