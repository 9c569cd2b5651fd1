// Stand-in for FairyGUI's tween callbacks (the UI library is not here).
namespace FairyGUI
{
    public delegate void GTweenCallback();

    public delegate void GTweenCallback1(GTweener tweener);

    /// <summary>Gets the start, updates and end of a tween.</summary>
    public interface ITweenListener
    {
        void OnTweenStart(GTweener tweener);

        void OnTweenUpdate(GTweener tweener);

        void OnTweenComplete(GTweener tweener);
    }
}
