// Stand-in for FairyGUI's ITweenListener (the UI library is not here): gets a tween's start, updates and end.
namespace FairyGUI
{
    /// <summary>Gets the start, updates and end of a tween.</summary>
    public interface ITweenListener
    {
        void OnTweenStart(GTweener tweener);

        void OnTweenUpdate(GTweener tweener);

        void OnTweenComplete(GTweener tweener);
    }
}
