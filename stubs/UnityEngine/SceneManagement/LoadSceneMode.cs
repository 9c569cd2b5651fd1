// Stand-in for Unity's UnityEngine.SceneManagement.LoadSceneMode (the engine is not here).
namespace UnityEngine.SceneManagement
{
    /// <summary>Whether a loaded scene replaces the others or joins them.</summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }
}
