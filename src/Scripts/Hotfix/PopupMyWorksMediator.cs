/*
 * Popup-layer variant whose root is the popup window's content pane. It sizes the window from the
 * screen width, blocks closing and editing while isFreshingContent is set, and picks the sb3
 * button layout from the work type, version and unit subject.
 */
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
    [View("PopupMyWorks.Universal", VIEW_LAYERS.POPUPS)]
    public class PopupMyWorksMediator : MyWorksBase
    {
        public override string MediatorName => "PopupMyWorks";
        private PopupWindow Window => ViewComponent as PopupWindow;
        protected override GComponent Root => Window.contentPane;

        public override void OnCreate()
        {
            base.OnCreate();

            GObject close = Root.GetChild("close");
            close.onClick.Add(OnWinCloseClick);

            // At a 1920-wide screen the ratio is 1, giving a window width of 1480 and work content
            // of 1380; at 1440 they are 1118 and 1050.
            float ratio = (GRoot.inst.width - 1440f) / 480f;
            float width = 1118 + ratio * 362;
            ViewComponent.width = width;
            myWorkContent.width = 1050 + ratio * 330;
        }

        // 修改先弹窗口
        protected override void HandleEditHomework()
        {
            if (!isFreshingContent)
            {
                // The popup is hidden before the analytics event and before the base class sends
                // the edit notification.
                Window.Hide();
                UniversalEventTrack.TrackMyWorkEditButtonClicked(true, myWorkShowData);
                base.HandleEditHomework();
            }
        }

        protected override void ClickAnalyzeItem(EventContext context)
        {
            base.ClickAnalyzeItem(context);

            var isPythonUnit = curUnitData.subjectId == 11;

            if (myWorkShowData.questionType == "SCRATCH3D")
            {
                sb3ButtonPosController.SetSelectedIndex(isPythonUnit ? 5 : 4);
            }
            else if (myWorkShowData.questionVersion == CppNewConstDefine.Version)
            {
                sb3ButtonPosController.SetSelectedIndex(4);
            }
            else
            {
                sb3ButtonPosController.SetSelectedIndex(isPythonUnit ? 2 : 1);
            }

            SetModifyAndGuideShow();
        }

        private void OnWinCloseClick()
        {
            // Ignored while content is refreshing, so the window stays open until the refresh has
            // finished.
            if (!isFreshingContent)
            {
                Window.Hide();
            }
        }
    }
}
