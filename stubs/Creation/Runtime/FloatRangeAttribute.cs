// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.FloatRangeAttribute (the engine is not here):
// the range a number property's slider covers.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>The range a number property's slider covers.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class FloatRangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public FloatRangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
