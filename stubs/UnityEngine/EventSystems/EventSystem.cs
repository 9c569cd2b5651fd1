// Stand-in for Unity's UnityEngine.EventSystems.EventSystem (the engine is not here): the UI event
// system; the one enabled most recently is `current`.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Routes input to the UI.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[systems.Count - 1] : null; }
            set
            {
                if (value != null)
                {
                    systems.Remove(value);
                    systems.Add(value);
                }
            }
        }

        /// <summary>The first enabled input module on the same object.</summary>
        public BaseInputModule currentInputModule
        {
            get
            {
                foreach (BaseInputModule m in GetComponents<BaseInputModule>())
                {
                    if (m.isActiveAndEnabled)
                    {
                        return m;
                    }
                }
                return null;
            }
        }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            systems.Remove(this);
        }
    }
}
