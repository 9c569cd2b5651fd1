/*
 * Extends the user profile view with a settings toolbar item, a back button, a mobile background
 * width adjustment and a birthday picker built from a combo box dropdown. The dropdown holds three
 * scrolling lists for year, month and day. Each list is padded with NUM_ITEMS_TO_MIDDLE blank rows
 * at both ends, and its data index equals the first visible row, so the chosen value sits two rows
 * below the top. Scrolling or clicking writes the choice into tempUserInfo, and the day list is
 * rebuilt when the year or month changes the month's length. Closing the dropdown calls
 * OnSettingsChanged and shows the chosen date in the combo title.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using System;
using System.Collections.Generic;
using Scripts.Application;

namespace Scripts.Hotfix
{
    [View("UserProfile.Universal")]
    public class UniUserProfileMediator : UserProfileMediator
    {
        /// <summary>
        /// The years offered run from this value through DateTime.Now.Year inclusive.
        /// </summary>
        private const int START_YEAR = 1990;
        /// <summary>
        /// Blank rows added before and after each list. Months get 12 + 2 + 2 = 16 rows: rows 0–1
        /// and 14–15 are hidden, and row 2 shows month 1.
        /// </summary>
        private const int NUM_ITEMS_TO_MIDDLE = 2;

        private ToolbarItem settingsBtn;
        private GComboBox comboBirthday;
        private GList comboList;
        private GList yearList;
        private GList monthList;
        private GList dayList;

        private readonly string[] NO_USE = { "" };

        protected override string openSetBoxViewName => "PopupSetHeadBox.Universal";

        public override void OnCreate()
        {
            base.OnCreate();
            settingsBtn = new ToolbarItem(ViewComponent.GetChild("btnSettings").asCom, "设置");

            // BEGIN UNIVERSAL 20241119
            comboBirthday = ViewComponent.GetChild("comboBirthday").asComboBox;
            comboBirthday.displayObject.onTouchBegin.Add(OnComboTouchBegin);
            comboBirthday.dropdown.onRemovedFromStage.Add(OnComboDropdownClosed);

            comboList = comboBirthday.dropdown.GetChild("list").asList;
            // The outer dropdown list does not scroll by touch or wheel. Set replaces its
            // click-item listeners with a no-op, so clicks inside the picker run no handler
            // attached earlier to this list.
            comboList.scrollPane.touchEffect = false;
            comboList.scrollPane.mouseWheelEnabled = false;
            comboList.onClickItem.Set((context) => { });

            btnBack = ViewComponent.GetChild("btnNavBack").asButton;
            btnBack.onClick.Add(() =>
            {
                VeryFacade.Instance.NavigateBack();
            });

            if (IsMobile)
            {
                // 让背景铺满全屏
                ViewComponent.MakeFullScreen();
                var bg = ViewComponent.GetChild("bg");
                var remaining = ViewComponent.width - bg.width;
                // Keeps at least 320 of width beside the background. With a 1400-wide view and a
                // 1200-wide background, the remaining 200 is at most 320, so the background
                // shrinks to 1080. At a view width of 2000 it is left alone.
                if (remaining <= 320)
                {
                    bg.width = ViewComponent.width - 320;
                }
                Debug.Log("view width=" + ViewComponent.width + ", remaining =" + remaining + ", adjust =" + bg.width);
            }
            // END UNIVERSAL 20241119
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // BEGIN UNIVERSAL 20241119
            // 优化：如果没有生日，则年月日的文本为空
            if (nowUser.childBirthday == 0)
            {
                year.title = string.Empty;
                month.title = string.Empty;
                day.title = string.Empty;
            }

            // 填充生日默认文字
            comboBirthday.items = NO_USE; // fairygui bug need
            comboBirthday.title = string.Format("{0}年{1}月{2}日", tempUserInfo.currentYear, tempUserInfo.currentMonth, tempUserInfo.currentDay);

            // Builds the lists once on register. The null context skips the grey placeholder, so
            // the formatted title just set is kept.
            OnComboTouchBegin(null);
            // END UNIVERSAL 20241119
        }

        public override void OnRemove()
        {
            UniversalInitialization.navigateImmediate = false;
            base.OnRemove();
        }

        protected override void SetTempBirth()
        {
            // BEGIN UNIVERSAL 20241031
            // 这里不设置生日，应该是年份下拉菜单初始化后再提交
            // END UNIVERSAL 20241031
        }

        // BEGIN UNIVERSAL 20241119
        private void OnComboTouchBegin(EventContext context) 
        {
            // Touches that start in an input field do not rebuild the picker.
            if (context?.initiator is InputTextField)
                return;

            // The dropdown list's first child holds the three lists, which are fetched again on
            // every touch.
            GComponent content = comboList.GetChildAt(0).asCom;
            yearList = content.GetChild("year").asList;
            monthList = content.GetChild("month").asList;
            dayList = content.GetChild("day").asList;
            
            // bug: fairygui list的滚动步长会自动调整，始终设置步长到2个item
            SetScrollStep(yearList);
            SetScrollStep(monthList);
            SetScrollStep(dayList);

            yearList.itemRenderer = OnFillYearItem;
            monthList.itemRenderer = OnFillMonthItem;
            dayList.itemRenderer = OnFillDayItem;

            yearList.onClickItem.Add(OnClickListItem);
            monthList.onClickItem.Add(OnClickListItem);
            dayList.onClickItem.Add(OnClickListItem);

            // Removing before adding keeps repeated touches from stacking several scroll handlers
            // on one list.
            yearList.scrollPane.onScroll.Remove(UpdateCurrentYear);
            monthList.scrollPane.onScroll.Remove(UpdateCurrentMonth);
            dayList.scrollPane.onScroll.Remove(UpdateCurrentDay);
            yearList.scrollPane.onScroll.Add(UpdateCurrentYear);
            monthList.scrollPane.onScroll.Add(UpdateCurrentMonth);
            dayList.scrollPane.onScroll.Add(UpdateCurrentDay);

            UpdateYearList(false);
            UpdateMonthList(false);
            UpdateDayList(false);
            // Only a real touch swaps in the grey placeholder. The formatted date comes back when
            // the dropdown closes.
            if (context != null)
                comboBirthday.title = "[color=#999999]请选择生日[/color]";
        }

        private void SetScrollStep(GList list) 
        {
            if (list == null)
                return;

            float scrollStep = UIConfig.defaultScrollStep/2;
            list.scrollPane.scrollStep = scrollStep; 
        }

        // 选择器关闭，提交设置并刷新生日文字
        private void OnComboDropdownClosed()
        {
            OnSettingsChanged();
            comboBirthday.title = string.Format("{0}年{1}月{2}日", tempUserInfo.currentYear, tempUserInfo.currentMonth, tempUserInfo.currentDay);
        }

        private List<int> years = new List<int>();

        /// <summary>
        /// Renders row index as years[index − NUM_ITEMS_TO_MIDDLE] and hides the padding rows. It
        /// records each row object under its data index for click lookup and SetListSelected. For
        /// example, row 2 shows years[0], the START_YEAR entry.
        /// </summary>
        private void OnFillYearItem(int index, GObject obj)
        {
            index -= NUM_ITEMS_TO_MIDDLE; // see method UpdateYearList
            obj.visible = index >= 0 && index < years.Count;
            if (index >= 0 && index < years.Count)
            {
                obj.text = string.Format("{0}年", years[index]);
                yearsIndexMap[index] = obj;
            }
        }
        private void OnClickListItem(EventContext context)
        {
            // The clicked row is found by scanning the map for its object. The list then scrolls
            // with animation to put the choice in the middle slot.
            if (context.initiator == yearList)
            {
                foreach (var pair in yearsIndexMap)
                {
                    if (pair.Value == context.data)
                    {
                        tempUserInfo.currentYear = years[pair.Key];
                    }
                }
                UpdateYearList(true);
            }
            else if (context.initiator == monthList)
            {
                foreach (var pair in monthsIndexMap)
                {
                    if (pair.Value == context.data)
                    {
                        tempUserInfo.currentMonth = months[pair.Key];
                    }
                }
                UpdateMonthList(true);
            }
            else if (context.initiator == dayList)
            {
                foreach (var pair in daysIndexMap)
                {
                    if (pair.Value == context.data)
                    {
                        tempUserInfo.currentDay = days[pair.Key];
                    }
                }
                UpdateDayList(true);
            }
        }


        private List<int> months = new List<int>();
        /// <summary>
        /// Same mapping as for years: row index − 2 gives the month index, and rows 0–1 and 14–15
        /// stay hidden.
        /// </summary>
        private void OnFillMonthItem(int index, GObject obj)
        {
            index -= NUM_ITEMS_TO_MIDDLE; // see method UpdateMonthList
            obj.visible = index >= 0 && index < months.Count;
            if (index >= 0 && index < months.Count)
            {
                obj.text = string.Format("{0}月", months[index]);
                monthsIndexMap[index] = obj;
            }
        }

        private List<int> days = new List<int>();
        private Dictionary<int, GObject> yearsIndexMap = new Dictionary<int, GObject>();
        private Dictionary<int, GObject> monthsIndexMap = new Dictionary<int, GObject>();
        private Dictionary<int, GObject> daysIndexMap = new Dictionary<int, GObject>();

        /// <summary>
        /// Same mapping again: row index − 2 gives the day index, and padding rows are hidden.
        /// </summary>
        private void OnFillDayItem(int index, GObject obj)
        {
            index -= NUM_ITEMS_TO_MIDDLE; // see method UpdateDayList
            obj.visible = index >= 0 && index < days.Count;
            if (index >= 0 && index < days.Count)
            {
                obj.text = string.Format("{0}日", days[index]);
                daysIndexMap[index] = obj;
            }
        }

        private void UpdateYearList(bool anim = false)
        {
            years.Clear();
            for (int year = START_YEAR; year <= System.DateTime.Now.Year; ++year)
            {
                years.Add(year);
            }
            // Two padding rows at each end let the first and last year scroll into the middle
            // slot.
            yearList.numItems = years.Count + NUM_ITEMS_TO_MIDDLE + NUM_ITEMS_TO_MIDDLE;

            int currentYearIndex = years.IndexOf(tempUserInfo.currentYear);
            int idx = currentYearIndex; // see method OnFillYearItem
            // With setFirst true, row currentYearIndex goes to the top. Row currentYearIndex + 2,
            // which shows the current year, then sits two rows below it.
            yearList.ScrollToView(currentYearIndex, anim, true);
            SetListSelected(yearList, idx);
        }

        private void UpdateMonthList(bool anim = false)
        {
            months.Clear();
            for (int month = 1; month <= 12; ++month)
            {
                months.Add(month);
            }
            monthList.numItems = months.Count + NUM_ITEMS_TO_MIDDLE + NUM_ITEMS_TO_MIDDLE;

            int currentMonthIndex = months.IndexOf(tempUserInfo.currentMonth);
            int idx = currentMonthIndex; // see method OnFillMonthItem
            monthList.ScrollToView(currentMonthIndex, anim, true);
            SetListSelected(monthList, idx);
        }

        private void UpdateDayList(bool anim = false)
        {
            days.Clear();
            // The month length follows the current year and month; February has 29 days in a leap
            // year and 28 otherwise.
            for (int day = 1; day < System.DateTime.DaysInMonth(tempUserInfo.currentYear, tempUserInfo.currentMonth) + 1; ++day)
            {
                days.Add(day);
            }
            dayList.numItems = days.Count + NUM_ITEMS_TO_MIDDLE + NUM_ITEMS_TO_MIDDLE;

            int currentDayIndex = days.IndexOf(tempUserInfo.currentDay);
            // A day missing from the new month falls back to the last day. Day 31 in a 30-day
            // month gives index −1, so index 29 and day 30 are used, and tempUserInfo is updated
            // to match.
            currentDayIndex = (-1 == currentDayIndex ? days.Count - 1 : currentDayIndex);
            tempUserInfo.currentDay = days[currentDayIndex];
            int idx = currentDayIndex; // see method OnFillDayItem
            dayList.ScrollToView(currentDayIndex, anim, true);
            SetListSelected(dayList, idx);
        }

        private void UpdateCurrentYear()
        {
            // The first visible row's index is the data index of the middle slot. It is clamped
            // into range, so padding rows map to the first or last year.
            int index = Math.Clamp(yearList.GetFirstChildInView(), 0, years.Count - 1);
            if (years[index] == tempUserInfo.currentYear)
                return;
            SetListSelected(yearList, index); // see method OnFillYearItem
            tempUserInfo.currentYear = years[index];            
            // The year can change February's length, so the day list is rebuilt.
            UpdateDayList(false);
        }

        private void UpdateCurrentMonth()
        {
            int index = Math.Clamp(monthList.GetFirstChildInView(), 0, months.Count - 1);
            // The month is always assigned, but the selection and the day list are refreshed only
            // when it changed.
            bool needResetDayList = (tempUserInfo.currentMonth != months[index]);
            tempUserInfo.currentMonth = months[index];
            if (needResetDayList)
            {
                SetListSelected(monthList, index);
                UpdateDayList(false);
            }
        }

        private void UpdateCurrentDay()
        {
            // A changed day needs no rebuild, only a new selection.
            int index = Math.Clamp(dayList.GetFirstChildInView(), 0, days.Count - 1);
            if (days[index] == tempUserInfo.currentDay)
                return;
            tempUserInfo.currentDay = days[index];
            SetListSelected(dayList, index);
        }

        /// <summary>
        /// Picks the index map that belongs to list, treating any list other than month or day as
        /// the year list. It then clears the selection and marks the mapped row's button selected.
        /// An index with no rendered row leaves nothing selected.
        /// </summary>
        private void SetListSelected(GList list, int index)
        {
            Dictionary<int, GObject> map = yearsIndexMap;
            if (list == monthList)
            {
                map = monthsIndexMap;
            }
            else if (list == dayList)
            {
                map = daysIndexMap;
            }

            list.ClearSelection();
            GObject item;
            if (map.TryGetValue(index, out item))
            {
                item.asButton.selected = true;
            }
        }
        // END UNIVERSAL 20241119
    }
}
