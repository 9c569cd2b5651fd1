// Stand-in for Unity's UnityEngine.EventSystems.BaseInput (the engine is not here): the input
// module's view of the device; it reads UnityEngine.Input.
namespace UnityEngine.EventSystems
{
    /// <summary>Input as seen by an input module.</summary>
    public class BaseInput : UIBehaviour
    {
        public virtual string compositionString
        {
            get { return Input.compositionString; }
        }
    }
}
