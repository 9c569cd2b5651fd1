// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.Effect (the engine is not here): a
// named effect or animation attached to an object.
namespace VeryFS.Creation.Runtime
{
    /// <summary>A named effect attached to an object. Nothing is drawn; playing is a flag.</summary>
    public class Effect : Object
    {
        public Effect(ObjectDefine define, string id)
            : base(define, id)
        {
        }

        /// <summary>Whether the effect plays.</summary>
        public bool IsEffectPlaying { get; private set; }

        public void StopEffect()
        {
            IsEffectPlaying = false;
        }

        protected override void OnStop()
        {
            IsEffectPlaying = false;
            base.OnStop();
        }
    }
}
