// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.MeshPart (the engine is not here): a
// 3D model placed in the world, with its animator.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A 3D model in the world, with an animator.</summary>
    public class MeshPart : Part
    {
        public MeshPart(ObjectDefine define, string id)
            : base(define, id)
        {
        }

        /// <summary>The model's animator.</summary>
        public PartAnimator Animator { get; } = new PartAnimator();
    }
}
