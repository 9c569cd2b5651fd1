/*
 * Turns touch events on a FairyGUI component into scene interaction for the creation runtime. When
 * a touch begins, the viewport is hit-tested. The result is a sprite click message, a drag of a
 * scene UI element, or a scene click message. Touch move and touch end drive DragDropHelper for
 * any drag in progress. The constructor subscribes the three handlers and Dispose removes them.
 */
using FairyGUI;
using Hetu.Block.UI;
using Hetu.IDE;
using Hetu.IDE.UI;
using System;
using UnityEngine;
using VeryFS.Creation.Editor;
using VeryFS.Creation.Runtime;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using Object = VeryFS.Creation.Runtime.Object;
using HitTestContext = VeryFS.Creation.Editor.HitTestContext;

namespace Scripts.Hotfix
{
    public class StageHitTester
    {
        GComponent component;
        DragContext mDragContext;
        HitTestContext mHitTestContext;
        SceneViewportHitTester hitTester;
        public StageHitTester(GComponent component)
        {
            component.onTouchBegin.Add(OnTouchBegin);
            component.onTouchMove.Add(OnTouchMove);
            component.onTouchEnd.Add(OnTouchEnd);
            this.component = component;

            hitTester = new NormalModeSceneViewportHitTester();
        }

        public void Dispose()
        {
            component.onTouchBegin.Remove(OnTouchBegin);
            component.onTouchMove.Remove(OnTouchMove);
            component.onTouchEnd.Remove(OnTouchEnd);
        }

        void OnTouchBegin(EventContext context)
        {
            // Touches are ignored when the component is null or hidden, for button index 2, and
            // when the hit lands on an answer dialog or a dialogue UI, so those overlays keep
            // their own input.
            if (component == null || !component.visible)
                return;
            if (context.inputEvent.button == 2)
                return;
            if (context.initiator is DisplayObject && (context.initiator as DisplayObject).GetHitUserData<AnswerQuestionDialog>() != null)
                return;
            //判断当前是否点击在对话框
            if (context.initiator is DisplayObject && (context.initiator as DisplayObject).GetHitUserData<DialogueUI>() != null)
                return;

            try
            {
                // The camera target is pushed before hit testing and popped in finally, so it is
                // restored even if a hit test throws.
                Object.context.global.PushCameraTarget();
                // A viewport click message is posted for every touch that reaches this point,
                // before it is known whether anything was hit.
                Object.context.AddMessage<ViewportClickMesasge>();
                VeryFS.Creation.Runtime.Object spriteObject = null;

                // Hit testing runs only when the touch came from inside this component.
                if (context.initiator is DisplayObject && FairyGUIUtils.IsHitFrom(context.initiator as DisplayObject, component))
                {
                    var project = MonoSingleton<ProjectRunner>.Instance.Project;
                    // The reused hit-test context gets the current camera and event context on
                    // every touch.
                    mHitTestContext.camera = project.Manager.GetService<CameraService>().current;
                    mHitTestContext.uiContext = context;

                    // DoHit runs only when PrepareHit succeeds, but HitObject is read either way.
                    if (hitTester.PrepareHit(null, ref mHitTestContext))
                    {
                        hitTester.DoHit(null, ref mHitTestContext);
                    }
                    spriteObject = hitTester.HitObject;

                    if (spriteObject == null)
                    {
                        if (hitTester.HitSceneUI != null)
                        {
                            // Capturing the touch keeps move and end events coming to this
                            // component while the scene UI element is dragged.
                            context.CaptureTouch();
                            mDragContext.context = context;
                            Singleton<DragDropHelper>.Instance.StartDrag(mDragContext, hitTester.HitSceneUI.component);
                        }
                        else
                        {
                            // With no sprite or scene UI hit, the scene itself is tested, and a
                            // hit reports the scene as the click source.
                            if (Singleton<HitTestHelper>.Instance.HitTest(mHitTestContext, project.scene))
                            {
                                var msg = Object.context.AddMessage<ObjectClickMesasge>();
                                msg.source = project.scene;
                                msg.senderName = project.scene.Name;
                            }
                        }

                    }
                    else
                    {
                        var msg = Object.context.AddMessage<IDESpriteClickedMessage>();
                        msg.source = spriteObject;
                        msg.senderName = hitTester.SenderName;
                    }
                }
            }
            finally
            {
                Object.context.global.PopupCameraTarget();
            }
        }

        void OnTouchMove(EventContext context)
        {
            // A drag follows only button 0 and stops updating while the runtime IsRunning.
            if (context.inputEvent.button != 0)
                return;

            if (Singleton<DragDropHelper>.Instance.DragObject != null && !Object.context.global.IsRunning)
            {
                mDragContext.context = context;
                Singleton<DragDropHelper>.Instance.Drag(mDragContext);
            }
        }

        void OnTouchEnd(EventContext context)
        {
            // EndDrag is called for every touch end, whatever the button and whether or not a drag
            // began, and it receives the final event context.
            mDragContext.context = context;
            Singleton<DragDropHelper>.Instance.EndDrag(mDragContext);
        }
    }
}
