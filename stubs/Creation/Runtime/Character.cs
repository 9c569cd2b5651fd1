// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Character (the engine is not here):
// a character model.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A character model.</summary>
    public class Character : MeshPart
    {
        public Character(ObjectDefine define, string id)
            : base(define, id)
        {
        }
    }
}
