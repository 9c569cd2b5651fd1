// Stand-in for Unity's UnityEngine.Device.Application (the engine is not here): the device view of
// Application; the same values as UnityEngine.Application.
namespace UnityEngine.Device
{
    /// <summary>Application information as seen by the device.</summary>
    public static class Application
    {
        public static string persistentDataPath
        {
            get { return UnityEngine.Application.persistentDataPath; }
        }
    }
}
