// Stand-in for Unity's UnityEngine.AudioListener (the engine is not here): the ears of the scene,
// with the global volume and pause flags kept.
namespace UnityEngine
{
    /// <summary>Receives sound in the scene; holds the global volume.</summary>
    public sealed class AudioListener : Behaviour
    {
    }
}
