/*
 * Drives a full-screen tutorial popup that reacts to two notifications. EVENT_ENTER_TUTORIAL_STEP
 * carries the tutorial, the object to highlight and an optional anchor; EVENT_CLOSE_POPUPTUTORIAL
 * hides the window. A step is drawn either as a reversed mask that cuts a hole over the target, or
 * as a zoomed capture of the target in a render texture, with a dialog placed next to the anchor.
 * Every placed element is recorded in anchorList and re-aligned each frame by HandleUpdate. The
 * dialog's Next button clears the step, sends EVENT_TUTORIAL_STEP_FINISHED and hides the mask
 * layer after a timer, and touchable flags turned off on targets are saved and later restored.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupTutorialView.Universal")]
    public class TutorialMediator : VeryMediator
    {
        private Tutorial tutorial;
        private GObject target;
        /// <summary>
        /// The dialog and the zoom image are placed against this object. It equals target unless
        /// the notification supplies a third element.
        /// </summary>
        private GObject anchorTarget;

        private Controller stepCtrl;
        private GObject rectMask;
        private GObject circleMask;
        private GLoader zoomLoader;
        private TutorialDialog dialog;
        /// <summary>
        /// Temporary render texture for zoom steps. ReleaseZoomRT returns it before each new
        /// capture, on Next and on removal.
        /// </summary>
        private RenderTexture zoomRt;
        /// <summary>
        /// Pending timer that hides maskLayer after Next. EnterTutorialStep cancels it, so a step
        /// that arrives before it fires keeps the layer shown.
        /// </summary>
        private FSTimer maskTimer;
        private GObject maskLayer;
        /// <summary>
        /// Touchable flags saved before targets are disabled. RestoreTargetTouchable writes them
        /// back in reverse order.
        /// </summary>
        private List<TouchableInfo> touchableInfos = new List<TouchableInfo>();
        /// <summary>
        /// Elements to re-align every frame, each paired with the object it follows.
        /// </summary>
        private List<AnchorInfo> anchorList = new List<AnchorInfo>();

        public TutorialMediator()
        {
        }

        public override string MediatorName => "TutorialMediator";

        private PopupWindow Window => ViewComponent as PopupWindow;

        private static readonly string[] notificationInterests =
        {
            "EVENT_ENTER_TUTORIAL_STEP",
            "EVENT_CLOSE_POPUPTUTORIAL",
        };

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();

            Window.onShowAnimation = (win) =>
            {
            };

            maskLayer = Window.contentPane.GetChild("maskLayer");
            rectMask = Window.contentPane.GetChild("rect");
            circleMask = Window.contentPane.GetChild("circle");
            stepCtrl = Window.contentPane.GetController("step");
            zoomLoader = Window.contentPane.GetChild("zoomLoader").asLoader;
            dialog = new TutorialDialog(Window.contentPane.GetChild("dialog").asCom);
            dialog.OnClickNext = OnClickNext;

            rectMask.RemoveFromParent(); // 遮罩预先创建，显示时添加
            circleMask.RemoveFromParent();
        }


        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(INotification notification)
        {
            if (notification.Name == "EVENT_ENTER_TUTORIAL_STEP")
            {
                // The body must be an object array with at least two elements. A third element, if
                // present, becomes the anchor.
                object[] body = (object[])notification.Body;
                tutorial = body[0] as Tutorial;
                target = body[1] as GObject;
                anchorTarget = (body.Length > 2) ? body[2] as GObject : target;
                // Gives touch back to the previous step's target before the new step disables its
                // own target.
                RestoreTargetTouchable();
                EnterTutorialStep();
            }
            else if (notification.Name == "EVENT_CLOSE_POPUPTUTORIAL")
            {
                Window.Hide();
            }
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            maskLayer.visible = false;

            // Paired with the removal in OnRemove. Without that removal, the stage would keep
            // calling HandleUpdate on a removed mediator.
            Stage.inst.onUpdate += HandleUpdate;
        }

        public override void OnRemove()
        {
            ReleaseZoomRT();
            RestoreTargetTouchable();
            anchorList.Clear();

            Stage.inst.onUpdate -= HandleUpdate;
            FSTimer.Cancel(ref maskTimer);
            base.OnRemove();
        }

        // 动态调整位置需要
        private void HandleUpdate()
        {
            // Re-aligns every recorded element each frame so it follows a target that moves. It
            // hides maskLayer when the union of all element rectangles lies fully off screen. For
            // example, with a 1920×1080 view and a single element at x 2000 and width 100, the
            // bounds do not intersect and the layer is hidden.
            if (anchorList.Count > 0)
            {
                Vector2 screenSize = new Vector2(ViewComponent.width, ViewComponent.height);
                Bounds screenBound = new Bounds(screenSize * 0.5f, screenSize);
                var firstInfo = anchorList[0];
                Bounds totalBound = new Bounds(firstInfo.source.xy + firstInfo.source.size * 0.5f, firstInfo.source.size);
                foreach (AnchorInfo info in anchorList)
                {
                    Bounds bound = new Bounds(info.source.xy + info.source.size * 0.5f, info.source.size);
                    totalBound.Encapsulate(bound);
                    // recordInfo is false here because adding to anchorList while the foreach
                    // walks it would throw InvalidOperationException.
                    AlignPosition(info.target, info.source, info.step, info.overrideDirection, false);
                }

                if (screenBound.Intersects(totalBound))
                {
                    maskLayer.visible = true;
                }
                else
                {
                    maskLayer.visible = false;
                }
            }
        }

        private void ReleaseZoomRT()
        {
            if (null != zoomRt)
            {
                RenderTexture.ReleaseTemporary(zoomRt);
                zoomRt = null;
            }
        }

        private void EnterTutorialStep()
        {
            TutorialStep step = tutorial.GetNextTutorialStep();
            stepCtrl.SetSelectedPage("none");

            UniversalEventTrack.TrackCodingGuidePageShow(tutorial.GetTutorialData());
            FSTimer.Cancel(ref maskTimer);

            if (target != null)
            {
                // Saves the target's current flag before this step may set it to false. If the
                // same target is saved twice, the backwards restore writes its earliest value
                // last. For example, saved as true, disabled, then saved again as false: restoring
                // writes false and then true.
                touchableInfos.Add(new TouchableInfo()
                {
                    target = target,
                    touchable = target.touchable
                });
            }
            anchorList.Clear();

            if (step != null)
            {
                maskLayer.visible = true;
                if (step.stepType == TutorialStep.StepType.Default)
                {
                    GObject mask = null;
                    stepCtrl.SetSelectedPage("default");
                    if (step.maskType == TutorialStep.MaskType.Rect)
                    {
                        mask = rectMask;
                    }
                    else if (step.maskType == TutorialStep.MaskType.Circle)
                    {
                        mask = circleMask;
                    }

                    // Removes the previous step's mask so that at most one mask is attached. A
                    // mask type that is neither Rect nor Circle leaves the view unmasked.
                    ViewComponent.mask?.RemoveFromParent();
                    ViewComponent.mask = null;
                    if (mask != null)
                    {
                        Window.contentPane.AddChild(mask);
                        if (target != null)
                        {
                            // Converts the target's top-left corner into the view's local
                            // coordinates so the mask covers the target exactly.
                            Vector2 pos = target.LocalToGlobal(Vector2.zero);
                            pos = ViewComponent.GlobalToLocal(pos);
                            mask.position = pos;
                            mask.size = target.GetScaledSize();
                            target.touchable = false;

                            // The step field is left null. The "none" direction keeps
                            // AlignPosition from reading it, so the mask snaps back to the
                            // target's top-left with no offset.
                            anchorList.Add(new AnchorInfo()
                            {
                                source = mask,
                                target = target,
                                overrideDirection = "none",
                            });
                        }
                        else
                        {
                            mask.Center();
                        }

                        ViewComponent.mask = mask.displayObject;
                        // With the mask reversed, the view is hidden inside the shape instead of
                        // outside it, leaving a hole over the target.
                        ViewComponent.reversedMask = true;
                    }

                    dialog.SetDialog(step);
                    AlignPosition(anchorTarget, dialog.Root, step);
                }
                else if (step.stepType == TutorialStep.StepType.Zoom)
                {
                    stepCtrl.SetSelectedPage("zoom");

                    ReleaseZoomRT();

                    // Zoom steps need a non-null target. For a component target, the child named
                    // hotspot bounds the capture. For a 200×300 target with a hotspot at (0, 40)
                    // and height 60, the texture is 200×60 and the capture is shifted by (0, -40).
                    Vector2 offset = Vector2.zero;
                    float height = target.height;
                    GComponent comp = target as GComponent;
                    if (comp != null)
                    {
                        GObject hotspot = comp.GetChild("hotspot");
                        offset = -hotspot.position;
                        height = hotspot.height;
                    }

                    target.touchable = false;
                    zoomRt = RenderTexture.GetTemporary((int)target.width, (int)height);
                    CaptureCamera.Capture(target.displayObject, zoomRt, height, offset);
                    // The loader's NTexture is created once, then reloaded with each new render
                    // texture.
                    if (null == zoomLoader.texture)
                    {
                        zoomLoader.texture = new NTexture(zoomRt);
                    }
                    else
                    {
                        zoomLoader.texture.Reload(zoomRt, null);
                    }

                    zoomLoader.size = step.zoomSize;
                    dialog.SetDialog(step);
                    AlignPosition(anchorTarget, dialog.Root, step);
                    // The "none" override puts the zoom image at the anchor's top-left, while the
                    // dialog placed above follows the step's direction.
                    AlignPosition(anchorTarget, zoomLoader, step, "none");
                }
                else
                {
                    HotLog.Error("[Tutorial]Unsupported tutorial step " + step.stepType);
                }
            }
        }

        /// <summary>
        /// Moves align next to target, in align's parent coordinates. Unless recordInfo is false,
        /// it also records the pair for per-frame updates. The direction is overrideDirection when
        /// that is non-empty, and step.direction otherwise. Example: an anchor at (100, 200) sized
        /// 80×40, an align 50 high, direction "top" and step.offset (0, -10). Then x becomes 100 +
        /// 40 = 140, y becomes 200 − 50 = 150, and the offset gives (140, 140).
        /// </summary>
        private void AlignPosition(GObject target, GObject align,
            TutorialStep step, string overrideDirection = "", bool recordInfo = true)
        {
            if (recordInfo)
            {
                anchorList.Add(new AnchorInfo()
                {
                    source = align,
                    target = target,
                    step = step,
                    overrideDirection = overrideDirection
                });
            }

            // Without a target the element is centred instead.
            if (target == null)
            {
                align.Center();
            }
            else
            {
                Vector2 pos = target.LocalToGlobal(Vector2.zero);
                pos = align.parent.GlobalToLocal(pos);
                Vector2 size = target.GetScaledSize();
                var direction = string.IsNullOrEmpty(overrideDirection) ? step.direction : overrideDirection;
                if (!string.IsNullOrEmpty(direction))
                {
                    Vector2 offset = (step != null) ? step.offset : Vector2.zero;
                    switch (direction)
                    {
                        case "left":
                            pos.x -= align.width;
                            break;
                        case "top":
                            pos.x += size.x * 0.5f;
                            pos.y -= align.height;
                            break;
                        case "bottom":
                            pos.x += size.x * 0.5f;
                            pos.y += size.y;
                            break;
                        case "right":
                            pos.x += size.x;
                            break;
                        // Any other direction, such as "none", keeps the target's top-left corner
                        // and drops the step offset.
                        default:
                            offset = Vector2.zero;
                            break;
                    }
                    // An empty direction skips this block, so neither a direction shift nor an
                    // offset is applied.
                    pos += offset;
                }

                align.position = pos;
            }
        }

        /// <summary>
        /// Releases the zoom texture, restores touch and stops per-frame alignment, then reports
        /// the step finished if a tutorial is set. The mask layer stays visible until the timer of
        /// 100 fires, and any step entered before then cancels that timer.
        /// </summary>
        private void OnClickNext()
        {
            ReleaseZoomRT();
            RestoreTargetTouchable();
            anchorList.Clear();

            if (tutorial != null)
            {
                UniversalEventTrack.TrackCodingGuideButtonClick(tutorial.GetTutorialData());
                stepCtrl.SetSelectedPage("none");
                ViewComponent.mask?.RemoveFromParent();
                ViewComponent.mask = null;
                tutorial.SetTutorialStepFinished();
                Facade.SendNotification("EVENT_TUTORIAL_STEP_FINISHED", null);
            }
            FSTimer.Cancel(ref maskTimer);
            maskTimer = FSTimer.CreateEx(100, (item) =>
            {
                // Clears the field only if it still points at this timer, so a newer timer is not
                // lost.
                if (item == maskTimer)
                {
                    maskTimer = null;
                }

                // A cancelled timer leaves the layer as it is.
                if (!item.canceled)
                {
                    maskLayer.visible = false;
                }
            });
        }

        private void RestoreTargetTouchable()
        {
            // Runs backwards so that when an object was saved more than once, its earliest saved
            // flag is written last.
            for (int i = touchableInfos.Count - 1; i >= 0; i--)
            {
                touchableInfos[i].target.touchable = touchableInfos[i].touchable;
            }

            touchableInfos.Clear();
        }

        /// <summary>
        /// One saved touchable flag and the object it belongs to.
        /// </summary>
        private class TouchableInfo
        {
            public GObject target;
            public bool touchable;
        }

        private class AnchorInfo
        {
            // 需要对齐的目标（如遮罩）
            public GObject source;

            // 提供锚点
            public GObject target;

            // 对齐时使用的方向与偏移
            public TutorialStep step;

            // 按需覆盖step direction
            public string overrideDirection;
        }
    }

    /// <summary>
    /// Wraps the dialog component. It sets the text and direction page from a step and forwards
    /// btnNext clicks to OnClickNext.
    /// </summary>
    class TutorialDialog
    {
        private Controller directionCtrl;
        private GTextField descText;
        private GComponent root;
        public Action OnClickNext;

        public GComponent Root => root;

        public TutorialDialog(GComponent root)
        {
            this.root = root;
            directionCtrl = root.GetController("direction");
            descText = root.GetChild("desc").asTextField;

            // OnClickNext is read at click time, so a handler assigned after construction is still
            // used, and an unassigned one is skipped.
            root.GetChild("btnNext").onClick.Add(() => { OnClickNext?.Invoke(); });
        }

        public void SetDialog(TutorialStep step)
        {
            descText.text = step.text;
            // Selects the direction controller page named after step.direction, the same value
            // AlignPosition uses to place the dialog.
            directionCtrl.SetSelectedPage(step.direction);
        }
    }
}
