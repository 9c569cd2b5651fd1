/*
 * A drop-down that turns a FairyGUI combo box into a two-level menu: subjects are the top rows,
 * and clicking one opens its sub-categories just below it. Every row's value is a number. A
 * subject row holds the subject id, and a sub-category row holds subject id × 100 + its index, so
 * 302 is subject 3, index 2. Callers run InitItems to load the subject rows and then
 * SetCategoryData to load sub-categories, red dots and the current choice. Row clicks rebuild the
 * items and values and re-render the list. Choosing a sub-category closes the popup and fires
 * onChange with the subject id and the index.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using System.Linq;
using Newtonsoft.Json;
using PureMVC.Patterns;
using Scripts.Application;
using Scripts.Application.Constant;
using SensorsAnalytics;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Object = UnityEngine.Object;

namespace Scripts.Hotfix
{
    public class CreativeCombox
    {
        /// <summary>
        /// Gets the subject id and sub-category index only when a sub-category row is clicked,
        /// never when a subject row is clicked.
        /// </summary>
        public System.Action<int, int> onChange;//回调高阶实现

        /// <summary>
        /// Row index in the shown list, which ComboxValue uses to read mCombox.values; row clicks
        /// and SetCategoryData set it.
        /// </summary>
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

        private int ComboxValue
        {
            get
            {
                // Throws if the value at that row is not an integer string.
                return int.Parse(mCombox.values[_selectIndex]);
            }
        }

        /// <summary>
        /// Multiplier that packs a subject id and a sub-category index into one value; an index of
        /// 100 or more would decode as a different subject.
        /// </summary>
        private const int HighFactor = 100;
        private GList mList;
        private GComponent dropdown = null;
        private GComboBox mCombox = null;
        /// <summary>
        /// Key is the subject id; each list holds sub-category names in input order, and its
        /// positions are the indexes packed into the values.
        /// </summary>
        private Dictionary<int, List<string>> mSubCategories = new Dictionary<int, List<string>>(); // 各科目的二级分类
        /// <summary>
        /// Key is the subject id; each list holds the positions, within mSubCategories, of the
        /// sub-categories marked with a dot.
        /// </summary>
        private Dictionary<int, List<int>> mReddotDic = new Dictionary<int, List<int>>(); // 二级分类下的“红点”列表

        private List<string> level1Items; // 1级 items备份
        private List<string> level1Values; // 1级 values备份
        /// <summary>
        /// Id of the subject whose sub-categories are open, or 0 when none is.
        /// </summary>
        private int mCurrentExpandSubjectId;
        /// <summary>
        /// The packed value of the chosen sub-category; it stays 0 until SetCategoryData runs, and
        /// while it is 0 RefreshTitle does nothing.
        /// </summary>
        private int currentValue = 0;
        private int _selectIndex = 0;
        private AppProxy mAppProxy;

        public CreativeCombox(GComboBox combox)
        {
            mCombox = combox;
            dropdown = combox.dropdown;
            mList = combox.dropdown.GetChild("list") as GList;
            mList.onClickItem.Set(__clickItem);
            mCombox.visibleItemCount = 9;
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            // Runs each time the popup opens, so the rows always reflect the latest items, values
            // and choice.
            mCombox.dropdown.onAddedToStage.Set(context =>
            {
                SensorsDataAPI.Track("u3d_creativespace_selectBox_click", mAppProxy.BuildCommonTrackProperties());
                RenderDropdownList();
                // 首次展示时，默认展开当前选项所在的科目
                if (mCurrentExpandSubjectId == 0)
                {
                    // Gets the subject of the current choice (302 gives 3), finds that subject's
                    // row, and fires its click event so it opens.
                    var subject = GetSubjectId_Level2Index(currentValue).Key;
                    for (global::System.Int32 i = 0; i < mCombox.values.Length; i++)
                    {
                        if (mCombox.values[i] == subject.ToString())
                        {
                            mList.GetChildAt(i).onClick.Call();
                            break;
                        }
                    }
                }
            });
        }

        public void SetCategoryData(List<CategoryData> mAllCategories, int subjectId, int level2Index)
        {
            if (mAllCategories.Count == 0)
            {
                return;
            }

            mSubCategories.Clear();
            mReddotDic.Clear();
            foreach (var d in mAllCategories)
            {
                // Groups entries by subject, keeping their input order.
                if (!mSubCategories.TryGetValue(d.subjectId, out var list))
                {
                    list = new List<string>();
                    mSubCategories.Add(d.subjectId, list);
                }
                list.Add(d.name);

                if (!mReddotDic.TryGetValue(d.subjectId, out var reddotList))
                {
                    reddotList = new List<int>();
                    mReddotDic.Add(d.subjectId, reddotList);
                }
                if (d.remindType.ToLower() == "dot")
                {
                    // IndexOf gives the first match, so if a subject has two entries with the same
                    // name, the dot goes to the first one's position.
                    reddotList.Add(list.IndexOf(d.name));
                }
            }

            // Example: subjectId 3 and level2Index 2 give 302.
            currentValue = subjectId * HighFactor + level2Index;
            selectedIndex = 1;
            // Puts every row already in the list back to the top-level look of the "category"
            // controller; the list is fully rebuilt when the popup next opens.
            for (int j = 0; j < mList.numChildren; j++)
            {
                var level1 = mList.GetChildAt(j);
                Controller cc = level1.asCom.GetController("category");
                cc.selectedIndex = 0;
            }
            RefreshTitle();
        }

        /// <summary>
        /// 初始化combox，将科目和其年级 加入combox，作为1级条目
        /// </summary>
        /// <param name="items">1级的items</param>
        /// <param name="values">1级的values</param>
        public void InitItems(List<string> items, List<string> values)
        {
            mCombox.items = items.ToArray();
            mCombox.values = values.ToArray();
            // Keeps the subject-only lists, which are copied each time a subject opens and
            // restored when it closes.
            level1Items = items;
            level1Values = values;
            mCurrentExpandSubjectId = 0;
        }

        /// <summary>
        /// 科目展开更新combox后的刷新
        /// </summary>
        /// <param name="items"></param>
        /// <param name="values"></param>
        private void SetItems(string[] items, string[] values)
        {
            mCombox.items = items;
            mCombox.values = values;
            RenderDropdownList();
        }

        private void RefreshTitle()
        {
            // The title changes only once a second-level value is held. A value of exactly 100,
            // meaning subject 1 at index 0, counts as a second-level value.
            if (currentValue >= HighFactor)
            {
                var (subjectId, level2Index) = GetSubjectId_Level2Index(currentValue);
                // Throws if the subject of currentValue has no entry from SetCategoryData.
                List<string> list = mSubCategories[subjectId];
                mCombox.title = list[level2Index];
            }
        }

        private void __clickItem(EventContext context)
        {
            GObject obj = (GObject)context.data;
            selectedIndex = mList.GetChildIndex(obj);

            global::System.Int32 v = ComboxValue; // values中为年级的条目，其返回值都为科目id

            // Only a sub-category click closes the popup, so a subject click leaves it open to
            // show the opened or closed rows.
            if (dropdown.parent is GRoot && v >= HighFactor)
                ((GRoot)dropdown.parent).HidePopup(dropdown);

            if (v >= HighFactor)
            { // 二级items被选中
                currentValue = v; //1级items的Value乘以100加2级Index即为 2级items当前索引
                var pair = GetSubjectId_Level2Index(v);
                onChange?.Invoke(pair.Key, pair.Value);
            }
            else if (mSubCategories.ContainsKey(v))
            { // 1级items被选中
                // A click on a different subject opens it and closes any other; a click on the
                // subject already open closes it.
                if (mCurrentExpandSubjectId != v)
                {
                    mCurrentExpandSubjectId = v;
                    List<string> category_items = new List<string>(level1Items);
                    List<string> category_values = new List<string>(level1Values);

                    int i;
                    var subjectText = v.ToString();
                    // Sub-categories go right after the subject's row. Example: values ["3","5"]
                    // with two sub-categories under 3 become ["3","300","301","5"].
                    i = level1Values.IndexOf(subjectText) + 1;
                    List<string> subCategories = mSubCategories[v];
                    category_items.InsertRange(i, subCategories);

                    List<string> items = new List<string>();
                    for (global::System.Int32 j = 0; j < subCategories.Count; j++)
                    {
                        global::System.Int32 tmp = (v * HighFactor) + j;
                        items.Add(tmp.ToString());
                    }
                    category_values.InsertRange(i, items);

                    SetItems(category_items.ToArray(), category_values.ToArray());
                }
                else
                {
                    mCurrentExpandSubjectId = 0;
                    SetItems(level1Items.ToArray(), level1Values.ToArray());
                }
                var subjectData = mAppProxy.BuildCommonTrackProperties();
                subjectData["subjectID"] = v;
                SensorsDataAPI.Track("u3d_creativespace_selectSubject_click", subjectData);
            }
            // 不论1级点中还是2级点中，进行选中高亮处理，和Title文本的刷新
            RefreshTitle();
        }

        /// <summary>
        /// 渲染每一条item。
        /// </summary>
        private void RenderDropdownList()
        {
            // Rows are rebuilt from pooled objects to match the current items and values.
            mList.RemoveChildrenToPool();
            // Integer division happens before the float cast, so this is the subject id of the
            // current choice (302 gives 3).
            global::System.Int32 index = Mathf.FloorToInt((Single)(currentValue / HighFactor));//2级<科目id>
            int cnt = mCombox.items.Length;
            for (global::System.Int32 i = 0; i < cnt; ++i)
            {
                GObject item = mList.AddItemFromPool();
                item.text = mCombox.items[i];
                item.name = (i < mCombox.values.Length) ? mCombox.values[i] : string.Empty;
                GTextField dotPlace = item.asCom.GetChild("dot_align").asTextField;
                Controller cc = item.asCom.GetController("category");
                // Throws if a value is not an integer string or if values is shorter than items.
                global::System.Int32 v = int.Parse(mCombox.values[i]);
                cc.selectedIndex = v >= HighFactor ? 1 : 0;
                Single w = item.asCom.GetChild("title").width;
                dotPlace.maxWidth = Mathf.CeilToInt(w);
                dotPlace.text = mCombox.items[i];
                dotPlace.visible = false;
                // Only the row whose value equals currentValue gets the check mark and highlight;
                // its subject row also uses the selected color.
                Boolean confirmState = v == currentValue; //对号是否出现
                item.asCom.GetChild("confirm").visible = confirmState;
                Controller colorCtrl = item.asCom.GetController("color");
                Boolean currentSubject = v == index; //字体是否被选中
                colorCtrl.selectedIndex = confirmState || currentSubject ? 1 : 0;
                GGraph highlightBg = item.asCom.GetChild("selectBg").asGraph;
                highlightBg.visible = confirmState;
                Controller ac = item.asCom.GetController("arrow"); //2级时没有箭头
                ac.selectedIndex = mCurrentExpandSubjectId == v ? 1 : 0; //默认所有1级科目都为收纳状态
                var dot = item.asCom.GetChild("dot");
                // A subject row shows a dot if any of its sub-categories has one; a sub-category
                // row shows a dot only if its own index is listed.
                if (v < HighFactor)
                {
                    var subjectId = v;
                    dot.visible = mReddotDic.ContainsKey(subjectId) && mReddotDic[subjectId].Count > 0;
                }
                else
                {
                    var pair = GetSubjectId_Level2Index(v);
                    dot.visible = mReddotDic.ContainsKey(pair.Key) && mReddotDic[pair.Key].Contains(pair.Value);
                }
            } // for i

            // Sizes the list to fit at most visibleItemCount rows.
            mList.ResizeToFit(mCombox.visibleItemCount);
        }

        private KeyValuePair<int, int> GetSubjectId_Level2Index(int value)
        {
            // Splits a packed value, for example 302 into (3, 2); a value below 100 gives (0,
            // value).
            global::System.Int32 subjectId = Mathf.FloorToInt((Single)(value / HighFactor));
            global::System.Int32 index = value - subjectId * HighFactor;
            return new KeyValuePair<int, int>(subjectId, index);
        }
    }
}
