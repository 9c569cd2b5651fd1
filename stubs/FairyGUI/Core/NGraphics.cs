// Stand-in for FairyGUI's NGraphics (the UI library is not here): the mesh of a display node; nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    /// <summary>The mesh and material of a display node (nothing is drawn).</summary>
    public class NGraphics
    {

        /// <summary>The mesh factory of the node.</summary>
        public IMeshFactory meshFactory;

        /// <summary>The factory of type T (made and kept on first use).</summary>
        public T GetMeshFactory<T>() where T : IMeshFactory, new()
        {
            if (!(meshFactory is T))
            {
                meshFactory = new T();
            }

            return (T)meshFactory;
        }

        public void SetMeshDirty()
        {
        }

        public void Dispose()
        {
        }
    }
}
