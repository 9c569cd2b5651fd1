/*
 * Adapts the mistake popup to the universal layout. It goes full screen, widens the left number
 * panel with the view width and adds a category combo box whose index drives the page controller.
 * A listener on the combo's button controller plays an expand or a collapse transition. On
 * registration the combo goes back to the first category and is hidden during a weekly mistakes
 * quest. Closing reports the quest end before navigating back, and CreateMistakeComboBox
 * substitutes the universal combo and tree classes.
 */
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [View("Mistakes.Universal")]
    public class UniMortonMistake : PopupMortonMistake
    {
        public const string TAG = "[UniMortonMistake]";

        static readonly string[] categories = new[] { "待订正", "全部错题" };
        private GComboBox categoryCombo; // 切换分类的下拉框
        Transition comboElapseAnim;
        Transition comboCollapseAnim;
        Controller comboButtonCtrl;

        AppProxy _appProxy;

        public override void OnCreate()
        {
            base.OnCreate();
            var com = (FairyGUI.GComponent)ViewComponent;
            com.MakeFullScreen();

            var canvas = com.GetChild("canvas_ex");
            // Not clamped: 0 at width 1440 and 1 at 1920, so the left panel is 360 wide at 1440
            // and 426 at 1920, and keeps growing or shrinking outside that range.
            var delta = (com.width - 1440) / 480;
            this.leftNumCom.width = 360 + 66 * delta;
            categoryCombo = com.GetChild("mistakeCombo").asComboBox;

            comboButtonCtrl = categoryCombo.GetController("button");

            comboElapseAnim = categoryCombo.GetTransition("elapse");
            comboCollapseAnim = categoryCombo.GetTransition("collapse");

            categoryCombo.items = categories;
            categoryCombo.onChanged.Add(OnMistakeComboChanged);

            // Sizes the combo to its widest category name, with the extra width passed as 32.
            categoryCombo.width = UniversalUtils.CalculateTextWidth(categoryCombo.items, categoryCombo.GetChild("title").asTextField, 32, 0);

            comboButtonCtrl.onChanged.Add(() =>
            {
                var prevPage = comboButtonCtrl.previousPage;
                var curPage = comboButtonCtrl.selectedPage;

                // Entering the down page plays the expand transition and leaving it plays
                // collapse; any other change plays nothing.
                if (curPage == "down")
                    comboElapseAnim.Play();
                else if (prevPage == "down")
                    comboCollapseAnim.Play();

            });
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            categoryCombo.selectedIndex = 0;
            // OnCloseClick uses this proxy, so a close is expected to come only after
            // registration.
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            categoryCombo.visible = true;
            // During a weekly mistakes quest the category switch is hidden and the current page
            // stays.
            if (_appProxy.QuestManager.IsInWeeklyQuest(QuestContentType.Mistakes))
            {
                categoryCombo.visible = false;
            }
        }

        protected override void CreateMistakeComboBox()
        {
            mMistakeCombox = new UniMistakeCombox(courseComboBox, curSourceType);
            mMistakeLeftCombox = new UniMistakeLeftComboxEx(leftCombox, curSourceType);
            SelectUnitBoard = new UnitSelectBoard(unitBoard, curSourceType);
        }

        protected override void RefreshTopNum(int curCount)
        {
            base.RefreshTopNum(curCount);
            // After the base refresh, resizes the top number list to fit, passing 10 as the item
            // count.
            this.allTopNumList.ResizeToFit(10);
        }

        protected override void RefreshQuestion()
        {
            base.RefreshQuestion();
            questionContent?.EnableAutoContentSize();
        }

        /// <summary>
        /// Replaces the base close handling: it reports the quest end first and then navigates
        /// back.
        /// </summary>
        protected override void OnCloseClick()
        {
            _appProxy.QuestManager.ReportQuestEnd();
            Facade.NavigateBack(null);
        }

        private void OnMistakeComboChanged()
        {
            // Combo index maps one to one onto the page index, so the categories array has to stay
            // in the same order as the controller pages.
            pageController.selectedIndex = categoryCombo.selectedIndex;
        }
    }
}
