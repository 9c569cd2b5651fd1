/*
 * Moves an indicator bar between tab items along one axis, either vertical or horizontal. FromTo
 * picks a top_to_bottom or bottom_to_top transition by direction, then tweens the bar to the
 * centre of the target. A "barState" controller on the items, or on their parents when
 * controllerInParent is set, is switched to hide during the move and to show on the target
 * afterwards. SetTo jumps to a target with no animation. posTweener and currentAnim are kept
 * between calls so that a new move cancels the one still running.
 */
using UnityEngine;
using FairyGUI;

namespace Scripts.Hotfix
{
    internal class HomepageTabBarAnim
    {
        GComponent component;
        Transition ttbAnim;
        Transition bttAnim;
        GTweener posTweener;
        Transition currentAnim;
        private readonly bool horizontal;

        private readonly bool controllerInParent;
        
        public HomepageTabBarAnim(GComponent component, bool horizontal = false, bool controllerInParent = false)
        {
            this.component = component;
            this.horizontal = horizontal;
            this.controllerInParent = controllerInParent;
            ttbAnim = component.GetTransition("top_to_bottom");
            bttAnim = component.GetTransition("bottom_to_top");
        }

        public void FromTo(GObject from, GObject to)
        {
            //当from为空时，直接显示to
            from = from == null ? to : from;
            to = to == null ? from : to;
            if (from == to)
            {
                SetTo(to);
            }
            else
            {
                var fromPos = CalculateBarPosition(from);
                var toPos = CalculateBarPosition(to);
                // Direction compares the centres on the active axis. For example, moving
                // vertically from y=100 to y=300 gives true and plays top_to_bottom.
                bool fromSmallerThenTo = horizontal ? fromPos.x < toPos.x : fromPos.y < toPos.y;

                // Killing the old tween and stopping the old transition keeps a quick second tap
                // from leaving two moves fighting over the bar.
                posTweener?.Kill();
                component.visible = true;
                currentAnim?.Stop();
                currentAnim = fromSmallerThenTo ? ttbAnim : bttAnim;
                currentAnim.Play();
                
                var fromSource = controllerInParent ? from.parent : from;
                var toSource = controllerInParent ? to.parent : to;
                // Only the from side's controller decides whether the items' own bars are used.
                // When it exists, both items hide theirs while the shared bar moves.
                var targetExistState = fromSource?.asCom?.GetController("barState") != null;
                if (targetExistState) // 原来还在显示的低部bar，马上进入隐藏
                {
                    fromSource?.asCom?.GetController("barState")?.SetSelectedPage("hide");
                    toSource?.asCom?.GetController("barState")?.SetSelectedPage("hide");
                }

                if (horizontal)
                {
                    // The bar snaps to the start position, then waits 0.12 s and moves for 0.18 s,
                    // which finishes 0.3 s after the call.
                    component.x = fromPos.x;
                    posTweener = component
                        .TweenMoveX(toPos.x, 0.18f)
                        .SetEase(EaseType.QuadInOut)
                        .SetDelay(0.12f)
                        .OnComplete(() =>
                        {
                            posTweener = null;
                            // Once the bar arrives, the shared bar is hidden and the target's own
                            // bar is shown. Without a controller, the shared bar simply stays
                            // visible at the target.
                            if (targetExistState)
                            {
                                component.visible = false;
                                toSource?.asCom?.GetController("barState")?.SetSelectedPage("show");
                            }
                        });
                }
                else
                {
                    component.y = fromPos.y;
                    posTweener = component
                        .TweenMoveY(toPos.y, 0.18f)
                        .SetEase(EaseType.QuadInOut)
                        .SetDelay(0.12f)
                        .OnComplete(() =>
                        {
                            posTweener = null;
                            if (targetExistState)
                            {
                                component.visible = false;
                                toSource?.asCom?.GetController("barState")?.SetSelectedPage("show");
                            }
                        });
                }
            }
        }

        public void SetTo(GObject target)
        {
            if (target == null) return;
            if (horizontal)
                component.x = CalculateBarPosition(target).x;
            else
                component.y = CalculateBarPosition(target).y;
            var source = controllerInParent ? target.parent : target;
            var controller = source?.asCom?.GetController("barState");
            if (controller != null)
            {
                // With a controller present, the shared bar is hidden and the target shows its own
                // bar. Otherwise the shared bar stays at the target's centre.
                component.visible = false;
                controller.SetSelectedPage("show");
            }
        }

        private Vector2 CalculateBarPosition(GObject target)
        {
            // Maps the target's position from its parent's space into the bar's parent space, then
            // adds half the size to reach the centre. For example, a target at (40,10) of size
            // (80,20) in aligned parents gives (80,20).
            var pos = component.parent.GlobalToLocal(target.parent.LocalToGlobal(target.position));
            pos += target.size * 0.5f;
            return pos;
        }
    }
}
