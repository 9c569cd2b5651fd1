// Stand-in for the 3D creation engine's dummy point (the engine is not here): a named point of a
// scene object.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A named point of a scene object.</summary>
    public class DummyPoint : Part
    {
        public DummyPoint(ObjectDefine define, string id)
            : base(define, id)
        {
        }
    }
}
