// Stand-in for Unity's UnityEngine.Events.UnityAction delegates (the engine is not here).
namespace UnityEngine.Events
{

    /// <summary>A callback with one argument.</summary>
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>A callback with three arguments.</summary>
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
}
