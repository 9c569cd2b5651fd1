// Stand-in for the 3D creation engine's project-wide context (the engine is not here): the root
// object, the components of the running project and its flags.
using System;
using System.Collections.Generic;

namespace VeryFS.Creation.Runtime
{
    /// <summary>The project-wide state: root object, components, flags.</summary>
    public partial class GlobalContext
    {
        private readonly Dictionary<Type, object> mComponents = new Dictionary<Type, object>();
        private int mCameraTargets;

        /// <summary>The root of the object tree.</summary>
        public Object root;

        /// <summary>Whether the project runs in the debugger.</summary>
        public bool debugMode;

        /// <summary>Whether the project is playing.</summary>
        public bool IsRunning { get; internal set; }

        /// <summary>The component of type T; made the first time it is asked for.</summary>
        public T GetComponent<T>()
            where T : class, new()
        {
            if (!mComponents.TryGetValue(typeof(T), out var c))
            {
                c = new T();
                mComponents[typeof(T)] = c;
            }
            return (T)c;
        }

        /// <summary>Makes the stage camera the render target until PopupCameraTarget.</summary>
        public void PushCameraTarget()
        {
            mCameraTargets++;
        }

        /// <summary>Undoes the last PushCameraTarget.</summary>
        public void PopupCameraTarget()
        {
            if (mCameraTargets > 0)
            {
                mCameraTargets--;
            }
        }
    }
}
