/*
 * Builds a one-column accordion of levels and their units in a FairyGUI list. InitItemsEx takes
 * the level catalogue, picks default expanded level and selected unit, and reports them through
 * onChange. SetItemsEx flattens the catalogue into mComboxItemDatas with the expanded level's
 * units under it, and RenderDropdownList draws one row per entry. A unit click selects and reports
 * it. A level click expands it and raises onClickLevel, or collapses it if already expanded. List
 * row indexes double as indexes into mComboxItemDatas, so both are always rebuilt together.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{

    public class MistakeLeftCombox
    {
        GList mList = null;
        /// <summary>
        /// Receives the level id, unit id, templateId and levelSequence of the chosen unit.
        /// </summary>
        public Action<int, int, int, int> onChange;
        /// <summary>
        /// Receives the id and levelSequence of a newly expanded level. It is invoked directly, so
        /// it must be assigned before any level row is clicked.
        /// </summary>
        public Action<int, int> onClickLevel;
        public int CurrentExpandUnitId { get => mCurrentExpandUnitId; set => mCurrentExpandUnitId = value; }
        private List<ItemData> mComboxItemDatas;
        private List<MistakeLevelCatalogue> mistakeLevelCatalogues;
        private int _selectIndex;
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
        /// <summary>
        /// Id of the level whose units are listed. It is 0 before initialisation and -1 after the
        /// expanded level is clicked again.
        /// </summary>
        private int mCurrentExpandLevelId = 0;

        /// <summary>
        /// Id of the selected unit. 0 means none, in which case SetItemsEx picks the first unit of
        /// the expanded level.
        /// </summary>
        private int mCurrentExpandUnitId = 0;

        public MistakeLeftCombox(GComponent combox)
        {
            mList = combox.GetChild("list") as GList;
            mList.onClickItem.Set(__clickItem);
            mAppProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            bg1 = combox.GetChild("bg1").asGraph;
            bg2 = combox.GetChild("bg2").asGraph;
            // The background bars stay hidden until the list has rows.
            bg1.visible = false;
            bg2.visible = false;  // 更改背景色条
        }
        public void InitItemsEx(List<MistakeLevelCatalogue> _datas)
        {
            // SetItemsEx replaces this list below; this loop matters for the defaults it picks.
            mComboxItemDatas = new List<ItemData>();
            mistakeLevelCatalogues = _datas;
            mCurrentExpandLevelId = 0;
            mCurrentExpandUnitId = 0;
            for (int i = 0; i < _datas.Count; i++)
            {
                ItemData itemData = new ItemData();
                itemData.id = _datas[i].levelId;
                itemData.name = _datas[i].levelName;
                itemData.itemType = ItemType.Parent;
                itemData.templateId = _datas[i].templateId;
                itemData.levelSequence = _datas[i].levelSequence;
                // The first level becomes the expanded one and supplies templateId and
                // levelSequence for the initial report.
                if (mCurrentExpandLevelId == 0)
                {
                    mCurrentExpandLevelId = itemData.id;
                    templateId = _datas[i].templateId;
                    levelSequence = _datas[i].levelSequence;
                }
                // The selected unit is the first unit of the first level that has any units, which
                // need not be the expanded level.
                if(mCurrentExpandUnitId == 0)
                {
                    if (_datas[i].mistakeUnitInfos != null && _datas[i].mistakeUnitInfos.Count > 0)
                        mCurrentExpandUnitId = _datas[i].mistakeUnitInfos[0].unitId;
                }
                mComboxItemDatas.Add(itemData);
            }
            SetItemsEx();
            // Fires once even when no units were found, in which case the unit id is 0.
            onChange?.Invoke(mCurrentExpandLevelId, mCurrentExpandUnitId, templateId, levelSequence);
        }
        /// <summary>
        /// Rebuilds the flat list from scratch: one row per level, with the expanded level's unit
        /// rows placed right after it. Example: levels A (units 7, 8) and B, with A expanded, give
        /// A, 7, 8, B.
        /// </summary>
        private void SetItemsEx()
        {
            mComboxItemDatas = new List<ItemData>();
            for (int i = 0; i < mistakeLevelCatalogues.Count; i++)
            {
                MistakeLevelCatalogue configInfo = mistakeLevelCatalogues[i];
                ItemData itemData = new ItemData();
                if (mCurrentExpandLevelId == configInfo.levelId)
                {
                    itemData.id = configInfo.levelId;
                    itemData.name = configInfo.levelName;
                    itemData.itemType = ItemType.Parent;
                    itemData.templateId = configInfo.templateId;
                    itemData.levelSequence = configInfo.levelSequence;
                    mComboxItemDatas.Add(itemData);
                    if (configInfo.mistakeUnitInfos != null)
                    {
                        for (int j = 0; j < configInfo.mistakeUnitInfos.Count; j++)
                        {

                            var info = configInfo.mistakeUnitInfos[j];
                            ItemData itemDataChild = new ItemData();
                            // With no unit selected yet, the first unit of the expanded level
                            // becomes the selection.
                            if (CurrentExpandUnitId == 0)
                            {
                                CurrentExpandUnitId = info.unitId;
                                // childIsChoose marks a level row that contains the selected unit,
                                // so that row is coloured even when collapsed.
                                itemData.childIsChoose = true;
                            }
                            if (CurrentExpandUnitId == info.unitId)
                            {
                                itemData.childIsChoose = true;
                            }
                            itemDataChild.id = info.unitId;
                            // A blank display name falls back to the unit's plain name.
                            if(string.IsNullOrWhiteSpace(info.unitShowName))
                            {
                                itemDataChild.name = info.unitName;
                            }
                            else
                            {
                                itemDataChild.name = info.unitShowName;
                            }

                            itemDataChild.itemType = ItemType.Child;
                            itemDataChild.templateId = configInfo.templateId;
                            itemDataChild.levelSequence = configInfo.levelSequence;
                            mComboxItemDatas.Add(itemDataChild);
                        }
                    }
                }
                else
                {

                    itemData.id = configInfo.levelId;
                    itemData.name = configInfo.levelName;
                    itemData.itemType = ItemType.Parent;
                    itemData.templateId = configInfo.templateId;
                    itemData.levelSequence = configInfo.levelSequence;
                    // 在这判断子items是否有被选中的，有的话父titile做选中
                    if (configInfo.mistakeUnitInfos != null)
                    {
                        for (int j = 0; j < configInfo.mistakeUnitInfos.Count; j++)
                        {
                            var info = configInfo.mistakeUnitInfos[j];
                            if (CurrentExpandUnitId == info.unitId)
                            {
                                itemData.childIsChoose = true;
                            }
                        }
                    }
                    mComboxItemDatas.Add(itemData);
                }
            }
            RenderDropdownList();
        }

        private void RefreshTitleEx()
        {

        }
        private void __clickItem(EventContext context)
        {
            GObject obj = (GObject)context.data;

            selectedIndex = mList.GetChildIndex(obj);
            // Valid because RenderDropdownList adds one row per entry of mComboxItemDatas, in
            // order.
            ItemData itemData = mComboxItemDatas[selectedIndex];
            currentItemData = itemData;
            // Child rows carry the templateId and levelSequence of their level, and those are
            // what gets reported here.
            if (itemData.itemType == ItemType.Child)
            {
                onChange?.Invoke(mCurrentExpandLevelId, itemData.id, itemData.templateId,itemData.levelSequence);
                // The report goes out before the new unit is stored and the list is rebuilt.
                CurrentExpandUnitId = itemData.id;
                SetItemsEx();
            }
            else
            {
                // Expanding another level changes neither the selected unit nor raises onChange.
                if (mCurrentExpandLevelId != currentItemData.id)
                {
                    mCurrentExpandLevelId = currentItemData.id;

                    onClickLevel.Invoke(mCurrentExpandLevelId, currentItemData.levelSequence);

                    SetItemsEx();
                }
                else
                {
                    // Clicking the expanded level again collapses it.
                    mCurrentExpandLevelId = -1;
                    SetItemsEx();
                }
            }
            RefreshTitleEx();
        }
        void RenderDropdownList()
        {
            mList.RemoveChildrenToPool();
            float height = 0;
            int cnt = mComboxItemDatas.Count;
            // The backgrounds are shown once any rows exist; an empty list does not hide them
            // again.
            if (cnt > 0)
            {
                bg1.visible = true;
                bg2.visible = true;
            }
            for (int i = 0; i < cnt; i++)
            {
               
                GObject item = mList.AddItemFromPool();
                ItemData itemData = mComboxItemDatas[i];
                item.text = itemData.name;
                item.name = itemData.name;
                // Every row is taken to be the same height, and the last row's height is the one
                // used below.
                height = item.height;
                Controller category = item.asCom.GetController("category");
                category.selectedIndex = itemData.itemType == ItemType.Child ? 1 : 0;

                Controller color = item.asCom.GetController("color");
                color.selectedIndex = 0;
           

               

                item.asCom.GetChild("confirm").visible = false;
                

                // 表示 ： 两种类型的item
                //  ■■■|选择态
                //  □□□|非选择态
                // select
                // unselect

                Controller arrow = item.asCom.GetController("arrow");
                if(itemData.itemType == ItemType.Parent)
                {
                    // A level row is coloured when it holds the selected unit and shows the second
                    // arrow state when expanded.
                    color.selectedIndex = itemData.childIsChoose ? 1: 0;
                    arrow.selectedIndex = itemData.id == mCurrentExpandLevelId ? 1 : 0;
                }
                else
                {
                    // A unit row is coloured and ticked only when it is the selected unit.
                    color.selectedIndex = itemData.id == CurrentExpandUnitId ? 1 : 0;
                    item.asCom.GetChild("confirm").visible = itemData.id == CurrentExpandUnitId;
                }
            }
            // Touch scrolling is on only when the rows overflow the view, e.g. 12 rows of height
            // 60 (720) against a 540 view turns it on.
            float maskHeight = mComboxItemDatas.Count * height;
            if (mList.scrollPane != null)
            {
                // 用扩展的累加和 来判断 listview滑动条是否需要
                mList.scrollPane.touchEffect = maskHeight > mList.scrollPane.viewHeight ? true : false;
            }
        }
        /// <summary>
        /// Template and sequence of the first level, used only for the initial onChange.
        /// </summary>
        private int templateId = 0;
        private int levelSequence = 0;
        private int visibleItemCount = 9;
        /// <summary>
        /// One flat list row, either a level (Parent) or a unit (Child). Child rows copy their
        /// level's templateId and levelSequence.
        /// </summary>
        class ItemData
        {
            public int id;
            public ItemType itemType;
            public string name;
            public bool childIsChoose = false;
            public int templateId = 0;
            public int levelSequence = 0;
        }
        enum ItemType
        {
            Parent,
            Child
        }
        private AppProxy mAppProxy;
        private ItemData currentItemData;
        private GImage bg;
        private GGraph bg1;
        private GGraph bg2;
        /// <summary>
        /// Clears the rows and data and hides the backgrounds; the click handler stays attached.
        /// </summary>
        public void Dispose()
        {
            if (mComboxItemDatas != null)
            {
                mComboxItemDatas.Clear();
            }
            mistakeLevelCatalogues = null;
            mList.RemoveChildrenToPool();
            bg1.visible = false;
            bg2.visible = false;
        }
    }
}
