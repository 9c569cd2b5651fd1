/*
 * Drives a two-level subject/category combo box built on a FairyGUI dropdown list. When a subject
 * is expanded, its course categories are spliced into the list right below it. Category rows carry
 * the value subjectId * HighFactor + categoryId, so values above HighFactor are categories and
 * lower values are subjects. Callers set subjects with InitItems, then call SetCategoryData to
 * fill the category tables, report a default selection and expand it. Clicks either toggle a
 * subject's expansion or select a category and raise onChange, and RenderDropdownList redraws
 * rows, highlights and counts from the shared values.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{

    public class MistakeCombox
    {
        /// <summary>
        /// Multiplier that packs a subject id and a category id into one row value, e.g. subject 3
        /// with category 12 gives 30012. Packing only round-trips while category ids stay below
        /// 10000.
        /// </summary>
        public const int HighFactor = 10000;

        protected GList mList = null;
        protected GComponent dropdown;
        protected GComboBox mCombox = null;

        /// <summary>
        /// Per-subject category names and ids are kept at matching indexes, so a position in one
        /// list names the entry at that position in the other.
        /// </summary>
        protected Dictionary<int, List<string>> mSubCategories = new Dictionary<int, List<string>>();
        protected Dictionary<int, List<int>> mSubCategorieValues = new Dictionary<int, List<int>>();
        public Action<int, int> onChange;
        protected List<string> level1Items;
        protected List<string> level1Values;
        /// <summary>
        /// Subject whose categories are currently spliced into the list; 0 means none is expanded.
        /// </summary>
        private int mCurrentExpandSubjectId = 0;

        /// <summary>
        /// Value of the clicked row. This works because RenderDropdownList adds one list child per
        /// combo item in order, so the list child index is also the index into mCombox.values.
        /// </summary>
        private int mComboxValue
        {
            get
            {
                return int.Parse(mCombox.values[_selectIndex]);
            }
        }

        private int _currentValue;
        private int _selectIndex;
        /// <summary>
        /// False when there is exactly one subject with one category in total. The combo is then
        /// hidden, the dropdown is not redrawn and clicks are ignored.
        /// </summary>
        private bool isDropList = true;
        private MistakeSourceType _sourceType = MistakeSourceType.Default;
        private AppProxy mAppProxy;
        public int currentValue
        {
            get
            {
                return _currentValue;
            }

            set
            {
                _currentValue = value;
                // A zero value is logged as an error but still stored.
                if (value == 0)
                {
                    Debug.LogError("!!!!!!!!!!!!!!!!!!!!!!!!");
                }
            }
        }
        public int selectedIndex
        {
            get
            {
                return _selectIndex;
            }
            set
            {
                _selectIndex = value;
            }
        }

        public MistakeCombox(GComboBox combox, MistakeSourceType sourceType)
        {
            _sourceType = sourceType;
            mCombox = combox;
            dropdown = combox.dropdown;
            mList = combox.dropdown.GetChild("list") as GList;
            // Set replaces any earlier click handler rather than adding a second one.
            mList.onClickItem.Set(__clickItem);
            mCombox.visibleItemCount = 9;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            // Cleared first so this handler is the only one. Each time the dropdown is shown, it
            // sends a tracking event and, if the list can drop, rebuilds the rows.
            mCombox.dropdown.onAddedToStage.Clear();
            mCombox.dropdown.onAddedToStage.Add((FairyGUI.EventContext context) =>
            {
                mAppProxy.TrackSensorsEvent("u3d_errBook_selectBox_cilck",
                    new JsonData
                    {
                        ["content_type"] = mAppProxy.BuildMistakeSourceString(_sourceType),
                    });
                if (!isDropList)
                {
                    return;
                }
                RenderDropdownList();
            });
        }
        /// <summary>
        /// Sets the subject level and clears all category tables, so it must run before
        /// SetCategoryData, which only appends to them.
        /// </summary>
        public void InitItems(List<string> items, List<string> values)
        {
            mCombox.items = items.ToArray();
            mCombox.values = values.ToArray();
            level1Items = items;
            level1Values = values;
            mSubCategories.Clear();
            mSubCategorieValues.Clear();
         
        }
        public void SetCategoryData(List<UserMistakeExamData> mAllCategories, int tempSubjectid = 0, int courseCategoryId = 0)
        {
            int count = 0;

            // Lists are reused when a subject id repeats, so that subject's categories are
            // appended after the earlier ones. The count totals every category across all
            // subjects.
            foreach (var mCategory in mAllCategories)
            {
                List<string> subNames;
                if (!mSubCategories.TryGetValue(mCategory.id, out subNames))
                {
                    subNames = new List<string>();
                    mSubCategories.Add(mCategory.id, subNames);
                }

                List<int> subValues;
                if (!mSubCategorieValues.TryGetValue(mCategory.id, out subValues))
                {
                    subValues = new List<int>();
                    mSubCategorieValues.Add(mCategory.id, subValues);
                }

                foreach (var item in mCategory.courseCategoryInfos)
                {
                    count++;
                    subNames.Add(item.courseCategoryName);
                    subValues.Add(item.courseCategoryId);
                }
            }
            // Defaults fall back to the first subject and that subject's first category. The
            // subject must exist in the tables with at least one category, or the lookups throw.
            if (tempSubjectid == 0)
            {
                tempSubjectid = int.Parse(level1Values[0]);
            }

            if (courseCategoryId == 0)
            {
                courseCategoryId = mSubCategorieValues[tempSubjectid][0];
            }
            // Example: subject 3 with category 12 gives 30012. When courseCategoryId was defaulted
            // above, it already equals the first id, so both lines give the same value.
            var indexId = tempSubjectid * HighFactor + mSubCategorieValues[tempSubjectid][0];
            if (courseCategoryId != 0)
            {
                indexId = tempSubjectid * HighFactor + courseCategoryId;
            }
            currentValue = indexId;
            selectedIndex = 1;
            // Puts every existing row back into the first 'category' state before the list is
            // rebuilt below.
            for (int i = 0; i < mList.numChildren; i++)
            {
                GObject obj = mList.GetChildAt(i);
                Controller con = obj.asCom.GetController("category");
                con.selectedIndex = 0;
            }
            // The chosen subject and category are reported before the title and list are
            // refreshed.
            onChange?.Invoke(tempSubjectid, courseCategoryId);
            isDropList = !(level1Items.Count == 1 && count == 1);
            mCombox.visible = isDropList;
            RefreshTitle();
            OpenDefaultItem(tempSubjectid);
        }
        /// <summary>
        /// Replaces the combo's items and values together and redraws at once, keeping rows and
        /// values aligned.
        /// </summary>
        protected void SetItems(string[] items, string[] values)
        {
            mCombox.items = items;
            mCombox.values = values;
            RenderDropdownList();
        }

        protected virtual void RefreshTitle()
        {
            // Only a category value (above HighFactor) changes the title, and the last assignment
            // leaves the subject's name as the title.
            if (currentValue > HighFactor)
            {
                var pair = GetSubjectId_Level2Index(currentValue);
                var subjectId = pair.Key;
                var index = pair.Value;
                List<string> items = mSubCategories[subjectId];
                mCombox.title = items[index];
                mCombox.title = GetSubjectNameById(subjectId);
            }
        }

        protected int GetIDByIndex(int subjectId, int index)
        {
            return mSubCategorieValues[subjectId][index];
        }

        /// <summary>
        /// Expands the given subject without tracking or toggling. Example: subjects ["3","5"] with
        /// subject 3 holding categories 12 and 14 give values ["3","30012","30014","5"]. If the id
        /// is not a subject, IndexOf gives -1 and the categories go in at the top.
        /// </summary>
        protected virtual void OpenDefaultItem(int id)
        {
            mCurrentExpandSubjectId = id;
            List<string> newItems = new List<string>(level1Items);
            // 找到 要展开的科目的索引  +1  作为 插入位置的itemIndex
            int insertIndex = level1Values.IndexOf(id.ToString()) + 1;
            // 当前科目下的戎所有子项目
            var subItems = mSubCategories[id];
            // 把科目的子选项（图片选项）也插入到第一级列表里
            newItems.InsertRange(insertIndex, subItems);

            List<string> newValues = new List<string>(level1Values);
            List<string> newSubValues = new List<string>();
            for (int i = 0; i < subItems.Count; i++)
            {
                var subItemValue = id * HighFactor + GetIDByIndex(id, i);
                newSubValues.Add(subItemValue.ToString());
            }
            newValues.InsertRange(insertIndex, newSubValues);
            SetItems(newItems.ToArray(), newValues.ToArray());
            RefreshTitle();
        }


        private void __clickItem(EventContext context)
        {
            if (!isDropList)
            {
                return;
            }
            GObject obj = (GObject)context.data;

            selectedIndex = mList.GetChildIndex(obj);
            // Only a category click closes the popup. A subject click leaves it open while the
            // list is rebuilt with or without that subject's categories.
            if (dropdown.parent is GRoot && mComboxValue > HighFactor)
                (dropdown.parent as GRoot).HidePopup(dropdown);

            //点击子项
            if (mComboxValue > HighFactor)
            {
                currentValue = mComboxValue;

                // 取出科目ID 与 子索引
                var pair = GetSubjectId_Level2Index(mComboxValue);
                // Reports the subject id and the category id recovered from its index, e.g. 30012
                // gives (3, 12).
                onChange?.Invoke(pair.Key, GetIDByIndex(pair.Key, pair.Value));
            }
            else //点击科目
            {
                if (mSubCategories.ContainsKey(mComboxValue))
                {
                    // Clicking a different subject expands it. Because the list is rebuilt from
                    // level1Items, any previous expansion disappears. Clicking the expanded
                    // subject again collapses back to subjects only.
                    if (mCurrentExpandSubjectId != mComboxValue)
                    {
                        /// 修改当前打开的子项目类型
                        mCurrentExpandSubjectId = mComboxValue;
                        mAppProxy.TrackSensorsEvent("u3d_errBook_selectSubject_cilck",
                            new JsonData { ["subjectId"] = mCurrentExpandSubjectId, ["content_type"] = mAppProxy.BuildMistakeSourceString(_sourceType), });
                        List<string> newItems = new List<string>(level1Items);
                        // 找到 要展开的科目的索引  +1  作为 插入位置的itemIndex
                        int insertIndex = level1Values.IndexOf(mComboxValue.ToString()) + 1;
                        // 当前科目下的戎所有子项目
                        var subItems = mSubCategories[mComboxValue];
                        // 把科目的子选项（图片选项）也插入到第一级列表里
                        newItems.InsertRange(insertIndex, subItems);

                        List<string> newValues = new List<string>(level1Values);
                        List<string> newSubValues = new List<string>();
                        for (int i = 0; i < subItems.Count; i++)
                        {
                            var subItemValue = mComboxValue * HighFactor + GetIDByIndex(mComboxValue, i);
                            newSubValues.Add(subItemValue.ToString());
                        }
                        newValues.InsertRange(insertIndex, newSubValues);
                        SetItems(newItems.ToArray(), newValues.ToArray());
                    }
                    else
                    {
                        mCurrentExpandSubjectId = 0;
                        SetItems(level1Items.ToArray(), level1Values.ToArray());
                    }
                }
            }
            RefreshTitle();
        }
        protected virtual void RenderDropdownList()
        {
            mList.RemoveChildrenToPool();
            // Integer division runs before the float cast, so this is the subject id of the
            // current selection, e.g. 30012 gives 3.
            var mainValue = Mathf.FloorToInt((float)(currentValue / HighFactor));

            int cnt = mCombox.items.Length;
            for (int i = 0; i < cnt; i++)
            {
                GObject item = mList.AddItemFromPool();

                item.text = mCombox.items[i];
                item.name = i < mCombox.values.Length ? mCombox.values[i] : string.Empty;

                // 把每项文字拷贝了一份
                //但是item.text 是项点击效果
                //当前文字做对齐撑大背景图片的作用
                // -------------
                //|  -   英语   |
                // -------------
                GTextField dot_align = item.asCom.GetChild("dot_align").asTextField;
                dot_align.text = mCombox.items[i];
                dot_align.visible = false;// 做背景图用

                Controller category = item.asCom.GetController("category");
                int iValue = int.Parse(mCombox.values[i]);
                // Category rows use the second 'category' state and subject rows the first.
                category.selectedIndex = iValue > HighFactor ? 1 : 0;
                float orgWidth = item.asCom.GetChild("title").width;
                dot_align.maxWidth = Mathf.CeilToInt(orgWidth);
                bool selected = iValue == currentValue;
                var hotPointSprite = item.asCom.GetChild("red_num_group");
                // Badges come from the app proxy's counts, keyed by the same row value, so subject
                // rows and category rows are looked up separately. The badge shows only for counts
                // above zero.
                hotPointSprite.visible = mAppProxy.unCorrectMistakeCountDic.ContainsKey(iValue) && mAppProxy.unCorrectMistakeCountDic[iValue] > 0;
                var hotPointText = item.asCom.GetChild("txt_red_num").asTextField;
                if (mAppProxy.unCorrectMistakeCountDic.ContainsKey(iValue))
                {
                    hotPointText.text = mAppProxy.unCorrectMistakeCountDic[iValue].ToString();
                }
                item.asCom.GetChild("confirm").visible = selected;

                Controller color = item.asCom.GetController("color");
                var isOrgCategory = iValue == mainValue;
                // A row is highlighted when it is the current selection or the subject that owns
                // it.
                color.selectedIndex = selected || isOrgCategory ? 1 : 0;

                Controller arrow = item.asCom.GetController("arrow");
                // Only the expanded subject's row shows the second arrow state.
                if (mCurrentExpandSubjectId != 0)
                {
                    arrow.selectedIndex = (i == level1Values.IndexOf(mCurrentExpandSubjectId.ToString())) ? 1 : 0;
                }
                else
                {
                    arrow.selectedIndex = 0;
                }
            }
            // 设置此sprite 填充满控件
            mList.ResizeToFit(mCombox.visibleItemCount);
        }

        /// <summary>
        /// Splits a packed value into the subject id and the category's index in that subject's
        /// list. The index is -1 when the category id is not listed, and an unknown subject makes
        /// the dictionary lookup throw.
        /// </summary>
        protected KeyValuePair<int, int> GetSubjectId_Level2Index(int value)
        {
            // 算出处于哪个科目分区的 科目ID   得到 索引1
            var idTemp1 = Mathf.FloorToInt((float)(value / HighFactor));
            // 算出在分区里的 安子项目偏移距离   得到 索引2
            var idTemp2 = value - idTemp1 * HighFactor;
            idTemp2 = mSubCategorieValues[idTemp1].IndexOf(idTemp2);

            var pair = new KeyValuePair<int, int>(idTemp1, idTemp2);
            return pair;
        }

        /// <summary>
        /// Looks up the name in the parallel level1 lists. An unknown id gives index -1, and the
        /// list lookup then throws.
        /// </summary>
        protected string GetSubjectNameById(int subjectId)
        {
            int index = level1Values.IndexOf(subjectId.ToString());
            return level1Items[index];
        }

        /// <summary>
        /// Only the combo's values are dropped; handlers and category tables remain.
        /// </summary>
        public void Dispose()
        {
            mCombox.values = null;
        }
    }
}
