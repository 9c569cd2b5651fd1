// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour (the engine is not here): the base of UI components.
namespace UnityEngine.EventSystems
{
    /// <summary>Base class of UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
    }
}
