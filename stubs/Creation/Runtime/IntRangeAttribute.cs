// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.IntRangeAttribute (the engine is not here):
// the range a whole-number property's slider covers.
using System;

namespace VeryFS.Creation.Runtime
{
    /// <summary>The range a whole-number property's slider covers.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IntRangeAttribute : Attribute
    {
        public readonly int min;
        public readonly int max;

        public IntRangeAttribute(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
    }
}
