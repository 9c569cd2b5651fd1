// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.SceneObject (the engine is not
// here): a part of the scene asset, with named dummy points that others can follow.
using System.Collections.Generic;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A part of the scene asset; its DummyPoint children are points others can follow.</summary>
    public class SceneObject : Part
    {
        public SceneObject(ObjectDefine define, string id)
            : base(define, id)
        {
        }

        /// <summary>The dummy points (children of type DummyPoint).</summary>
        public DummyPoint[] GetDummyPoints()
        {
            var list = new List<DummyPoint>();
            foreach (var child in Children)
            {
                if (child is DummyPoint d)
                {
                    list.Add(d);
                }
            }
            return list.ToArray();
        }
    }
}
