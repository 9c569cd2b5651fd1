// Stand-in for Unity's UnityEngine.SceneManagement.LoadSceneParameters (the engine is not here): options for loading a scene.
namespace UnityEngine.SceneManagement
{
    /// <summary>Options for loading a scene.</summary>
    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;

        public LoadSceneParameters(LoadSceneMode mode)
        {
            loadSceneMode = mode;
        }
    }
}
