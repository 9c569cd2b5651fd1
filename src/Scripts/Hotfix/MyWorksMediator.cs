/*
 * Full-screen homepage-layer variant of the my-works screen. It stretches the layout with the
 * screen width, picks an sb3 button layout from the selected work's type and version, hides
 * sharing for certain units, and records an analytics event before opening the editor.
 */
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("MyWorks.Universal", VIEW_LAYERS.HOMEPAGE)]
    public class MyWorksMediator : MyWorksBase
    {
        public override void OnCreate()
        {
            base.OnCreate();

            Root.MakeFullScreen();
            // Widths scale linearly from a 1440-wide screen: at 1920 the ratio is 1, giving
            // content 1680 and work content 1380; at 1440 they stay 1320 and 1050.
            var ratio = (Root.width - 1440f) / 480f;
            var contentWidth = 1320 + ratio * 360;
            content.width = contentWidth;
            myWorkContent.width = 1050 + ratio * 330;
        }

        protected override void ClickAnalyzeItem(EventContext context)
        {
            base.ClickAnalyzeItem(context);
            if (myWorkShowData.questionType == "SCRATCH3D")
            {
                sb3ButtonPosController.SetSelectedIndex(4);
            }
            else
            {
                // Matches any version string that contains the constant, not only an exact match.
                if (!string.IsNullOrEmpty(myWorkShowData.questionVersion) &&
                    myWorkShowData.questionVersion.Contains(CppNewConstDefine.Version))
                {
                    sb3ButtonPosController.SetSelectedIndex(3);
                }
                else
                {
                    sb3ButtonPosController.SetSelectedIndex(0);
                }
            }

            // 毕设或自由创作课作品，改为不可分享状态
            LessonUnitInfo unitInfo = curUnitData?.lessonLevelUnitData?.unitInfo;
            // Applied after the index choice, so it overrides whichever layout was picked above.
            if (curUnitData != null && curUnitData.subjectId == 22 &&
                unitInfo != null && unitInfo.unitContentSubjectIdTag == 11)
            {
                sb3ButtonPosController.SetSelectedPage("no_share");
            }

            //更改修改按钮与登录指引按钮状态
            SetModifyAndGuideShow();
        }

        // 修改直接进编辑
        protected override void HandleEditHomework()
        {
            UniversalEventTrack.TrackMyWorkEditButtonClicked(false, myWorkShowData);
            base.HandleEditHomework();
        }
    }
}
