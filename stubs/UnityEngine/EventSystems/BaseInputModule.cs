// Stand-in for Unity's UnityEngine.EventSystems.BaseInputModule (the engine is not here): turns
// input into UI events; `input` reads the device state.
namespace UnityEngine.EventSystems
{
    /// <summary>Base class of input modules.</summary>
    public abstract class BaseInputModule : UIBehaviour
    {
        private BaseInput defaultInput;

        public BaseInput inputOverride { get; set; }

        /// <summary>The input override, or a BaseInput added to this object.</summary>
        public BaseInput input
        {
            get
            {
                if (inputOverride != null)
                {
                    return inputOverride;
                }
                if (defaultInput == null)
                {
                    defaultInput = GetComponent<BaseInput>() ?? gameObject.AddComponent<BaseInput>();
                }
                return defaultInput;
            }
        }
    }
}
