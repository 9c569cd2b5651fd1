/*
 * Shows the user's coin history as a paged, scrollable list with three tabs: all, gained and
 * spent. Each tab is fetched from WebAPI eight rows per page into mBillPageList, which backs a
 * virtual GList. Scrolling near the bottom asks for the next page until a short or empty page
 * marks the end. Switching tabs clears the list and bumps requestVersion so a late response for
 * the old tab is dropped.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime;
using LitJson;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    [View("PopupCoinDetail.Main")]
    public class PopupCoinDetailMediator : VeryMediator
    {
        /// <summary>
        /// Page size sent to the server; a page with fewer rows is taken as the last one.
        /// </summary>
        const int ITEM_COUNT_PER_PAGE = 8;
        public override string MediatorName
        {
            get { return "PopupCoinDetailMediator"; }
        }

        private PopupWindow window
        {
            get { return ViewComponent as PopupWindow; }
        }

        private GList mList;
        private GList radioGroup;
        private GTextField mNoMore;
        private GGroup mLoading;
        private GLoader mBtnClose;
        private GLoader mBtnClose1;
        private GGroup mCoinGroup;
        private GGroup mNoCoinGroup;
        private int currentSelectIndex;
        private AppProxy mAppProxy;

        private List<BillData> mBillPageList = new List<BillData>();
        private System.DateTime _date197011 = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

        /// <summary>
        /// Order matches the radio list, and the value is sent as the bill type: All 0, Gain 1,
        /// Consume 2.
        /// </summary>
        protected enum CoinTab
        {
            All,
            Gain,
            Consume
        }

        private CoinTab currentTabType
        {
            get { return (CoinTab)currentSelectIndex; }
        }

        /// <summary>
        /// Loaded page count used by OnScroll to pick the next page: 16 bills give 16 / 8 = 2, so
        /// page 3 is requested.
        /// </summary>
        int CurrentPageCount
        {
            get
            {
                float pageCount = mBillPageList.Count / ITEM_COUNT_PER_PAGE;
                return Mathf.CeilToInt(pageCount);
            }
        }

        override public void OnCreate()
        {
            HotLog.LogTrack(MediatorName, "OnCreate");

            radioGroup = window.contentPane.GetChild("radio_list").asList;
            mNoMore = window.contentPane.GetChild("no_more").asTextField;
            mLoading = window.contentPane.GetChild("loading_group").asGroup;
            mBtnClose = window.contentPane.GetChild("btnclose").asLoader;
            mBtnClose1 = window.contentPane.GetChild("btnclose1").asLoader;
            mCoinGroup = window.contentPane.GetChild("group_coin").asGroup;
            mNoCoinGroup = window.contentPane.GetChild("group_no_coin").asGroup;

            (window.contentPane.GetChild("question").asLoader).onClick.Set(() =>
            {
                Facade.ShowWindowAsync("PopupCollectionDescription.Collection");
            });
            (window.contentPane.GetChild("question_nocoin").asLoader).onClick.Set(() =>
            {
                Facade.ShowWindowAsync("PopupCollectionDescription.Collection");
            });
            mList = window.contentPane.GetChild("list").asList;
            // Virtual mode creates rows only for visible items, each filled by RenderListItem from
            // mBillPageList by index.
            mList.SetVirtual();
            mList.itemProvider = GetListItemResource;
            mList.itemRenderer = RenderListItem;
            mList.scrollPane.onScroll.Add(OnScroll);
            radioGroup.onClickItem.Set(OnRadioClick);
            mBtnClose.onClick.Add(OnClose);
            mBtnClose1.onClick.Add(OnClose);
            mAppProxy = mAppProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
        }

        override public void OnRegister(object[] args)
        {
            HotLog.LogTrack(MediatorName, "OnRegister");
            base.OnRegister(args);
            // Each registration starts on an empty All tab with the end flag cleared before page 1
            // is requested.
            mList.numItems = 0;
            mNoMore.visible = false;
            mLoading.visible = false;
            hasGetAllData = false;
            mNoCoinGroup.visible = false;
            mCoinGroup.visible = false;

            currentSelectIndex = 0;
            radioGroup.selectedIndex = currentSelectIndex;

            RequestData(1);
        }

        override public void OnRemove()
        {
            HotLog.LogTrack(MediatorName, "OnRemove");
            base.OnRemove();
            mBillPageList.Clear();
        }

        /// <summary>
        /// Resetting isRequestingData lets the new tab's page 1 start at once instead of being
        /// ignored behind the old tab's request.
        /// </summary>
        private void OnRadioClick(FairyGUI.EventContext context)
        {
            currentSelectIndex = radioGroup.selectedIndex;
            mBillPageList.Clear();
            RefreshList();
            requestVersion++;
            isRequestingData = false;
            RequestData(1);
            mList.scrollPane.ScrollTop();
        }

        bool hasGetAllData = false;
        bool isRequestingData = false;
        /// <summary>
        /// A request whose captured value no longer matches discards its result.
        /// </summary>
        int requestVersion = 0;

        async void RequestData(int page)
        {
            // Only one request runs at a time. Scroll events during a load are ignored rather than
            // queued. A tab switch abandons the running load.
            if (isRequestingData)
                return;

            isRequestingData = true;
            mLoading.visible = true;
            int version = requestVersion;
            await WebAPI.Instance.GetAccountBillList(mAppProxy.UserId, page, ITEM_COUNT_PER_PAGE, (int)currentTabType);
            // A stale response returns without touching mLoading or isRequestingData, which now
            // belong to the newer request.
            if (version != requestVersion)
                return;
            // On a nonzero error code nothing is added and the loading state is just cleared, so a
            // later scroll can retry.
            if (WebAPI.Instance.errorCode == 0)
            {
                if (WebAPI.Instance.requestedData.ContainsKey("data"))
                {
                    JsonData dataArray = WebAPI.Instance.requestedData["data"];
                    // An empty or non-array page ends the tab; on page 1 it means no bills at all,
                    // so the no-coin group replaces the list.
                    if (dataArray == null || dataArray.Count <= 0 || dataArray.IsArray == false)
                    {
                        hasGetAllData = true;
                        mNoMore.visible = true;
                        bool noCoinYet = page == 1;
                        mNoCoinGroup.visible = noCoinYet;
                        mCoinGroup.visible = !noCoinYet;
                    }
                    else
                    {
                        // 5 rows on a page of 8 set hasGetAllData; exactly 8 leave it false, so
                        // one more request follows.
                        hasGetAllData = dataArray.Count < ITEM_COUNT_PER_PAGE;
                        mNoCoinGroup.visible = false;
                        mCoinGroup.visible = true;
                        foreach (JsonData data in dataArray)
                        {
                            BillData bill = new BillData();
                            bill.Parse(data);
                            mBillPageList.Add(bill);
                        }
                        RefreshList();
                    }
                }
            }
            mLoading.visible = false;
            isRequestingData = false;
        }

        private void RefreshList()
        {
            mList.numItems = mBillPageList.Count;
        }

        private string GetListItemResource(int index)
        {
            string res = "ui://Main/CoinDetailItem";

            return res;
        }

        protected void RenderListItem(int index, GObject obj)
        {
            try
            {
                GTextField txt_reason = (obj.asCom.GetChild("title") as GTextField);
                GTextField txt_coin_change = obj.asCom.GetChild("change_num").asTextField;
                GTextField txt_date = obj.asCom.GetChild("date").asTextField;
                GTextField txt_time = obj.asCom.GetChild("time").asTextField;
                GTextField txt_coin = obj.asCom.GetChild("sum").asTextField;
                Controller controllerColor = obj.asCom.GetController("change_color");

                BillData billData = mBillPageList[index];
                txt_reason.text = billData.notes;
                // eventType 13 is shown as a gain with a plus sign and colour index 1; any other
                // type is shown as spending with a minus sign.
                string symbol = billData.eventType == 13 ? "+" : "-";
                txt_coin_change.text = symbol + billData.changeCount;
                txt_coin.text = billData.total.ToString();
                controllerColor.SetSelectedIndex(billData.eventType == 13 ? 1 : 0);

                DateTime converTime = TimeUtil.TimeStampMillisecondsToDateTime(billData.ctime);
                txt_date.text = converTime.ToString("yyyy-MM-dd");
                txt_time.text = converTime.ToString("HH:mm:ss");
            }
            catch (Exception e)
            {
                VeryFS.Framework.App.Log.Error(e);
            }
        }

        void OnClose()
        {
            window.Hide();
        }

        void OnScroll()
        {
            // Past 95% of the scroll range the next page is requested, or the no-more label shown
            // once all data is loaded; scrolling back up hides it.
            if (mList.scrollPane.percY > 0.95f)
            {
                if (hasGetAllData)
                {
                    mNoMore.visible = true;
                }
                else
                {
                    RequestData(CurrentPageCount + 1);
                }
            }
            else
            {
                mNoMore.visible = false;
            }
        }
    }

    /// <summary>
    /// As a struct, Parse must run on the local value before it is added, since the list stores a
    /// copy.
    /// </summary>
    public struct BillData
    {
        public int eventType;
        public string notes;
        public int changeCount;
        public int total;
        public long ctime;

        public void Parse(JsonData data)
        {
            eventType = data.ReadInt("eventType", 0);
            notes = data.ReadString("notes", "");
            changeCount = data.ReadInt("changeCount", 0);
            total = data.ReadInt("total", 0);
            // The JSON key is cTime; each Read call passes a fallback of 0 or an empty string.
            ctime = data.ReadLong("cTime", 0);
        }
    }
}
