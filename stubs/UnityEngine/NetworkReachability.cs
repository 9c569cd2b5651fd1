// Stand-in for Unity's UnityEngine.NetworkReachability (the engine is not here): how the device reaches the internet.
namespace UnityEngine
{
    /// <summary>How the device can reach the internet.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }
}
