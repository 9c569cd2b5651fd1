// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.PartSet (the engine is not here): a
// group of parts moved together.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A group of parts moved together.</summary>
    public class PartSet : Part
    {
        public PartSet(ObjectDefine define, string id)
            : base(define, id)
        {
        }
    }
}
