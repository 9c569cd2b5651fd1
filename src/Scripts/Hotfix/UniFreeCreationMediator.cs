/*
 * Extends the free-creation screen with a sliding tab indicator, a network-error page with a retry
 * button, and list column counts fitted to the screen width. It also positions the QR popup by
 * screen side and selects a page from the current creation model's type. Tab changes clear both
 * lists and move the indicator before the base class reloads. The retry button calls only the base
 * reload.
 */
using System;
using FairyGUI;
using Scripts.Application;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using GList = FairyGUI.GList;
using GObject = FairyGUI.GObject;
using GComponent = FairyGUI.GComponent;

namespace Scripts.Hotfix
{
    [View("FreeCreation.Universal", 0)]
    public class UniFreeCreationMediator : FreeCreationMediator
    {
        Controller modelTypeCtrl;
        Controller netErrorCtrl;
        HomepageTabBarAnim tabBarAnim;
        GObject tabOther;
        GObject tabMine;
        
        public override void OnCreate()
        {
            base.OnCreate();

            // Built once here; the tab indicator is later moved with SetTo or FromTo.
            tabBarAnim = new HomepageTabBarAnim(ViewComponent.GetChild("tabBarAnim").asCom, true, false);
            modelTypeCtrl = ViewComponent.GetController("modelType");
            netErrorCtrl = ViewComponent.GetController("netError");
            m_qrcode.GetChild("right").asCom.GetController("dir").SetSelectedIndex(1);
            ViewComponent.GetChild("create_item").cursor = "clickhand";
            ViewComponent.MakeFullScreen();
            
            // The column counts for both lists are computed once, from the width the view has
            // after MakeFullScreen.
            UpdateListColumns(ViewComponent.GetChild("other_list").asList);
            UpdateListColumns(ViewComponent.GetChild("mine_list").asList);
            
            tabOther = ViewComponent.GetChild("n6");
            tabMine = ViewComponent.GetChild("mine_tab");
            
            ViewComponent.GetChild("netError").asCom.GetChild("btn_retry").onClick.Add(OnClickRetryButton);
        }

        public override void HandleNotification(INotification notification)
        {
            switch (notification.Name)
            {
                case "EVT_FREECREATION_SHOW_NET_ERROR":
                    // Shows the error page first, and the base class still gets the notification
                    // afterwards.
                    netErrorCtrl.selectedIndex = 1;
                    break;
            }

            base.HandleNotification(notification);
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            // Every showing starts with the error page hidden, and the tab indicator is placed
            // without animation.
            netErrorCtrl.selectedIndex = 0;
            UpdateTabBarAnim(true);
            // With no current model, the type page is left as it was. Python and DFPlayer share
            // the python page, Cpp gets the c++ page, and any other type gets scratch.
            if (_freeCreationProxy.CurCreationModel != null)
            {
                switch (_freeCreationProxy.CurCreationModel.type)
                {
                    case HomepageCreationModel.Type.Python:
                    case HomepageCreationModel.Type.DFPlayer:
                        modelTypeCtrl.SetSelectedPage("python");
                        break;
                    case HomepageCreationModel.Type.Cpp:
                        modelTypeCtrl.SetSelectedPage("c++");
                        break;
                    default:
                        modelTypeCtrl.SetSelectedPage("scratch");
                        break;
                }
            }
        }

        protected override void renderMineListItem(int index, GObject item)
        {
            // The hand cursor is set only when a row has none, so recycled rows are not changed
            // again.
            if (string.IsNullOrEmpty(item.cursor))
            {
                item.cursor = "clickhand";
            }

            base.renderMineListItem(index, item);
        }

        protected override void renderOtherListItem(int index, GObject item)
        {
            if (string.IsNullOrEmpty(item.cursor))
            {
                item.cursor = "clickhand";
            }

            base.renderOtherListItem(index, item);
        }

        protected override void PopupQRCode(GObject target)
        {
            GRoot.inst.ShowPopup(m_qrcode);
            Vector2 pt = target.LocalToGlobal(Vector2.zero);
            // Converts the target's top-left corner into the popup parent's coordinates so the
            // popup appears at the target.
            Vector2 posOnCom = m_qrcode.parent.GlobalToLocal(pt);
            float posX = posOnCom.x;
            string act = "left2right";
            // If the popup would pass the right edge of the root, the right2left transition is
            // played instead of left2right.
            if (posX + m_qrcode.width > GRoot.inst.width)
            {
                act = "right2left";
            }
            posOnCom.x = posX;
            m_qrcode.SetXY(posOnCom.x, posOnCom.y);
            m_qrcode.GetTransition(act).Play();
        }    

        protected override void onTabChange()
        {
            netErrorCtrl.selectedIndex = 0;
            // Moves the indicator toward the newly selected tab: tabOther for index 0, tabMine
            // otherwise.
            if (m_tab.selectedIndex == 0)
            {
                tabBarAnim.FromTo(tabMine, tabOther);
            }
            else
            {
                tabBarAnim.FromTo(tabOther, tabMine);
            }
            // Both lists are cleared before the base class reloads for the new tab.
            ClearListItem(m_mine_list);
            ClearListItem(m_other_list);
            base.onTabChange();
        }

        void UpdateTabBarAnim(bool immediate)
        {
            // Uses the same index mapping as onTabChange, so on first showing the indicator sits
            // where a tab change would put it.
            var curTab = m_tab.selectedIndex == 0 ? tabMine : tabOther;
            var targetTab = m_tab.selectedIndex == 0 ? tabOther : tabMine;
            if (immediate)
            {
                tabBarAnim.SetTo(targetTab);
            }
            else
            {
                tabBarAnim.FromTo(curTab, targetTab);
            }
        }

        void UpdateListColumns(GList list, int targetColumns = 6)
        {
            // Width of targetColumns items plus the gaps between them. With 200-wide items, a gap
            // of 20 and 6 columns, this gives 6*200 + 5*20 = 1300.
            float maxItemWidth = list.defaultItemSize.x * targetColumns + list.columnGap * (targetColumns - 1); // 列数，宽度
            float scrollWidth = (ViewComponent.width - maxItemWidth) / 2.0f; // 左右需要滚动的长度就是可以跑动的长度
            // If less than 50 would be left on each side, the method tries again with one column
            // fewer.
            if (scrollWidth < 50.0f)
            {
                UpdateListColumns(list, targetColumns - 1);
            }
            else
            {
                // Side padding cap, 24 at widths of 1440 or less and rising to 40 at 1920 and
                // above. With a view 1920 wide and 1300 of items, the leftover is 310 per side,
                // the cap is 40 and the padding is 270.
                float paddingMax = 24 + 16 * Math.Clamp(((float)ViewComponent.width - 1440) / 480, 0, 1);
                float scrollBarParentWidth = list.scrollPane != null && list.scrollPane.vtScrollBar != null ? list.scrollPane.vtScrollBar.width : 0;
                // When the leftover is no more than the cap, half of it plus half of the vertical
                // scrollbar width is used instead.
                int padding = scrollWidth > paddingMax ? (int)(scrollWidth - paddingMax) : (int)(scrollWidth * 0.5f + scrollBarParentWidth * 0.5f);
                list.columnCount = targetColumns;
                // The list is widened by the padding on both sides; in the example above it
                // becomes 1300 + 540 = 1840.
                list.width = maxItemWidth + padding * 2;
                list.margin = new Margin
                {
                    left = padding,
                    top = 0,
                    bottom = 40,
                    right = padding,
                };
                // If the items are still wider than the view or the padding is negative, the
                // method drops one more column.
                if (maxItemWidth > ViewComponent.width || padding < 0)
                {
                    UpdateListColumns(list, targetColumns - 1);
                }
            }
        }

        void OnClickRetryButton()
        {
            netErrorCtrl.selectedIndex = 0;
            // Calls only the base reload, so the lists are not cleared and the tab indicator does
            // not move.
            base.onTabChange();
        }
    }
}
