namespace Scripts.Hotfix
{
    /// <summary>
    /// Empty base hooks; the reporter calls Detect each frame, and calls Reset and Dispose on every
    /// detector.
    /// </summary>
    public class VideoTroubleDetector
    {
        public virtual void Detect(IVideoPlayer player, float deltaTime)
        {
        }

        public virtual void Dispose()
        {
        }

        public virtual void Reset()
        {
        }
    }
}
