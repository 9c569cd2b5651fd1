/*
 * A text tooltip whose title is limited to 313 px wide and wraps onto extra lines beyond that.
 * OnEnter(true) turns on auto-hide: touch begin, move and end on the stage all call Update. Update
 * hides the tooltip when the touch lands outside both the tooltip and the optional target last
 * passed to RefreshContent. Refresh takes a LiveStudentData and shows its Name.
 */
using System.Collections.Generic;
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS;
using Common;

namespace Scripts.Hotfix
{
    public class StudentNameInfo : UIBase
    {
        [UIName]
        private GTextField title;

        private bool m_AutoHide;
        private GComponent m_Target;

        public LiveStudentData ChatUser { get; private set; }

        public override void OnCreate(GComponent component)
        {
            base.OnCreate(component);
        }

        public override void OnEnter(params object[] Datas)
        {
            base.OnEnter(Datas);
            m_AutoHide = false;
            if (Datas.Length > 0)
            {
                // If present, the first argument must be a bool, or the cast throws.
                m_AutoHide = (bool)Datas[0];
            }
            if (m_AutoHide)
            {
                Stage.inst.onTouchBegin.Add(TouchBegin);
                Stage.inst.onTouchMove.Add(TouchMove);
                Stage.inst.onTouchEnd.Add(TouchEnd);
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // Uses the flag set at enter, so listeners are removed only when they were added.
            if (m_AutoHide)
            {
                Stage.inst.onTouchBegin.Remove(TouchBegin);
                Stage.inst.onTouchMove.Remove(TouchMove);
                Stage.inst.onTouchEnd.Remove(TouchEnd);
            }
        }

        protected override void RegisterEvent()
        {
            base.RegisterEvent();
        }

        protected override void UnregisterEvent()
        {
            base.UnregisterEvent();
        }

        public override void Refresh(params object[] Datas)
        {
            base.Refresh();
            ChatUser = Datas[0] as LiveStudentData;
            RefreshContent(ChatUser.Name);
        }

        public void RefreshContent(string txt, GComponent target = null)
        {
            title.text = txt;
            m_Target = target;

            // Short text sizes itself freely; for example, a 200 px title auto-sizes in both
            // directions. Longer text is held at 313 px width and grows in height as it wraps.
            if (title.textWidth <= 313)
            {
                title.autoSize = AutoSizeType.Both;
                return;
            }

            title.autoSize = AutoSizeType.Height;
            title.maxWidth = 313;
            title.width = 313;
        }

        void TouchBegin(EventContext cxt)
        {
            Update(cxt);
        }

        void TouchMove(EventContext cxt)
        {
            Update(cxt);
        }

        void TouchEnd(EventContext cxt)
        {
            Update(cxt);
        }

        void Update(EventContext cxt)
        {
            if (!Component.visible)
            {
                return;
            }
            DisplayObject display = Stage.inst.touchTarget;
            bool a1 = Component.IsAncestorOf(display?.gOwner) || display?.gOwner == Component;
            // With no target, a2 stays true, so the tooltip is never hidden by touches.
            bool a2 = true;
            if (m_Target != null)
            {
                a2 = m_Target.IsAncestorOf(display?.gOwner) || display?.gOwner == m_Target;
            }

            if (!a1 && !a2)
            {
                SetVisible(false, false);
            }
        }
    }
}
