// Stand-in for DOTween's DG.Tweening.Core.DOGetter/DOSetter (the library is not here): how a tween
// reads and writes the value it animates.
namespace DG.Tweening.Core
{
    /// <summary>Reads the current value of a tweened property.</summary>
    public delegate T DOGetter<out T>();

    /// <summary>Writes a new value to a tweened property.</summary>
    public delegate void DOSetter<in T>(T pNewValue);
}
