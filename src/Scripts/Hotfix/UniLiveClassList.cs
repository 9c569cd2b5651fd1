/*
 * Sets up the universal live-class list view: on creation it adds a settings toolbar item, makes
 * the view full screen, fits the class list's column count to the view width and wraps the tab-bar
 * animation object. Both the page list controller's change event and registration call
 * UpdateBarAnim. That method keeps the previously selected page in lastPage so the bar can animate
 * from the old page to the new one. Registration clears lastPage and hides every page's bar state,
 * so the first update after it moves the bar straight to the selected page.
 */
using FairyGUI;
using Scripts.Application;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("LiveClassList.Universal")]
    public class UniLiveClassList : LiveClassListMediator
    {
        private ToolbarItem settingsBtn;

        private HomepageTabBarAnim pageBarAnim;
        /// <summary>
        /// Page item selected at the previous UpdateBarAnim call; while it is null, the next update
        /// places the bar directly instead of animating.
        /// </summary>
        private GObject lastPage;

        public override string MediatorName => "UniLiveClassListMediator";

        protected override string LiveWidgetTarget => "LiveClassList.Universal";

        public override void OnCreate()
        {
            base.OnCreate();
            settingsBtn = new ToolbarItem(this.ViewComponent.GetChild("btn_settings").asCom, "设置");
            this.ViewComponent.MakeFullScreen();
            // Must follow MakeFullScreen, because UpdateListColumns measures the list against
            // ViewComponent.width.
            UpdateListColumns(this.ViewComponent.GetChild("classList").asList);
            pageBarAnim = new HomepageTabBarAnim(this.ViewComponent.GetChild("pageBarAnim").asCom.GetChild("barAnim").asCom, true, false);
            var pageListController = this.ViewComponent.GetController("pageListCtrl");
            pageListController.onChanged.Add(OnPageItemChanged);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // With lastPage cleared, the UpdateBarAnim call below snaps the bar to the selected
            // page instead of animating from a page left over from an earlier registration.
            lastPage = null;
            // 将所有 pageBarState 置为 hide
            for (int i = 0; i < pageList.numChildren; i++)
            {
                pageList.GetChildAt(i).asCom.GetController("barState").SetSelectedPage("hide");
            }
            UpdateBarAnim();
        }

        private void OnPageItemChanged()
        {
            UpdateBarAnim();
        }

        private void UpdateBarAnim()
        {
            var curPage = pageList.GetChildAt(pageList.selectedIndex);
            if (lastPage == null)
            {
                pageBarAnim.SetTo(curPage);
            }
            else
            {
                pageBarAnim.FromTo(lastPage, curPage);
            }
            lastPage = curPage;
        }

        /// <summary>
        /// Finds the largest column count, starting at targetColumns and recursing one lower each
        /// time, that leaves at least 50 units free on each side, then sets the column count, the
        /// width and symmetric margins. Example: item width 200, gap 20, view 1680 with six columns
        /// gives content 1300 and backDelta 190; canvasDelta is 24 + 16 * 0.5 = 32, so delta is 158
        /// and the list width is 1616.
        /// </summary>
        private void UpdateListColumns(GList list, int targetColumns = 6)
        {
            var listContentWidth = list.defaultItemSize.x * targetColumns + list.columnGap * (targetColumns - 1);
            var backDelta = (this.ViewComponent.width - listContentWidth) / 2;
            if (backDelta < 50)
            {
                UpdateListColumns(list, targetColumns - 1);
            }
            else
            {
                var verticalScrollbarWidth = list.scrollPane?.vtScrollBar?.width ?? 0;
                // Grows linearly from 24 at view width 1440 to 40 at 1920 and stays inside that
                // range for other widths.
                var canvasDelta = 24 + 16 * System.Math.Clamp((this.ViewComponent.width - 1440) / 480, 0f, 1f);
                // When the free side space exceeds canvasDelta, the margin keeps exactly
                // canvasDelta outside the list; otherwise the margin is half the free space plus
                // half the vertical scrollbar width.
                var delta = backDelta > canvasDelta ? (int)(backDelta - canvasDelta) : (int)(backDelta * 0.5f + verticalScrollbarWidth * 0.5f);
                list.columnCount = targetColumns;
                list.width = listContentWidth + delta * 2;
                list.margin = new Margin()
                {
                    left = delta,
                    top = 0,
                    bottom = 40,
                    right = delta,
                };
                // Tries again with one fewer column if the content is wider than the view or the
                // margin came out negative; the later call overwrites columnCount, width and
                // margin.
                if (listContentWidth > this.ViewComponent.width || delta < 0)
                {
                    UpdateListColumns(list, targetColumns - 1);
                }
            }
        }
    }
}
