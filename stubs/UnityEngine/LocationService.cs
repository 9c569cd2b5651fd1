// Stand-in for Unity's UnityEngine.LocationService (the engine is not here): there is no location
// device, so the user never enabled it.
namespace UnityEngine
{
    /// <summary>Access to the device's location (none here).</summary>
    public class LocationService
    {
        public bool isEnabledByUser
        {
            get { return false; }
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
