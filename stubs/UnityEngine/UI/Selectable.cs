// Stand-in for Unity's UnityEngine.UI.Selectable (the engine is not here): a UI control that can be
// interactable, with its colour tints.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base class of interactive UI controls.</summary>
    public class Selectable : UIBehaviour
    {
    }
}
