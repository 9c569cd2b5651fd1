// Stand-in for the 3D creation engine's NormalModeSceneViewportHitTester (the engine is not here):
// the hit test of the stage in play mode: the topmost UI object under the touch.
using VeryFS.Creation.Runtime;
using Object = VeryFS.Creation.Runtime.Object;

namespace VeryFS.Creation.Editor
{
    /// <summary>Play-mode hit test: the topmost UI object under the touch.</summary>
    public class NormalModeSceneViewportHitTester : SceneViewportHitTester
    {
        private readonly HitTestHelper mHelper = new HitTestHelper();

        public override void DoHit(object target, ref HitTestContext context)
        {
            var hit = mHelper.FindHit(context.TouchPosition, Object.context?.global.root);
            HitObject = hit;
            SenderName = hit?.Name;
        }
    }
}
