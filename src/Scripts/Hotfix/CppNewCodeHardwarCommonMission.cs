/*
 * Keeps the task web view of the hardware mission panel at its wanted bottom offset. Each Update
 * compares the wanted offset with the one measured from the view. The wanted offset comes from
 * SetExpireOffset, raised to the quick-input height while that bar shows.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using VeryFS.Utilities;

namespace Scripts.Hotfix
{
    public class CppNewCodeHardwarCommonMission : CppNewCodeCommonMission
    {
        public CppNewCodeHardwarCommonMission(ICodeIdeViewController ideViewCon, GComponent viewCom) : base(ideViewCon, viewCom)
        {
        }
        float expireOffset;
        float defaultOffset = 0;
        public void SetExpireOffset(float v)
        {
            // Values below defaultOffset (0) are raised to it.
            this.expireOffset = Mathf.Max(this.defaultOffset,v);
        }

        void TaskAreaRectCheck()
        {
            var expireOffset = this.expireOffset;
            var ojConsole = this.cppNewCodeViewController.GetQuickInput();
            if (ojConsole != null && ojConsole.IsShown)
            {
                expireOffset = Mathf.Max(expireOffset, ojConsole.QuickInputHeight);
            }
            var nowOffset = GetFactOffset();
            // Resizes only on a gap over 5 units: view 800, title bar 40, gold offset 0 and web
            // view 600 measure 160, so a wanted 200 triggers ResizeWebSize(200).
            if (Mathf.Abs(expireOffset - nowOffset) > 5)
            {
                ResizeWebSize(expireOffset);
            }
        }
        private float GetFactOffset()
        {
            var totalHeight = PopupCppNewCodeIDEMediator.StaticViewComponnet.size.y - cppNewCodeViewController.taskTitleBar.size.y;
                totalHeight -= cppNewCodeViewController.GoldTaskMissionHeightOffset;
            var y = totalHeight - cppNewCodeViewController.taskMissionWebView.size.y;
            return y;
        }

        protected override void Update()
        {
            TaskAreaRectCheck();
            base.Update();
        }
    }
}
