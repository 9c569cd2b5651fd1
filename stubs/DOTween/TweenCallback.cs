// Stand-in for DOTween's DG.Tweening.TweenCallback (the library is not here): the callback that
// tweens fire on start, update, completion and kill.
namespace DG.Tweening
{
    /// <summary>A tween callback without arguments.</summary>
    public delegate void TweenCallback();
}
