/*
 * Shows a paged leaderboard popup whose rows pile up as pages arrive. OnCreate finds the widgets
 * and hooks up the close button, the virtual list renderer and the pull-up handler. OnRegister
 * clears the rows held from any earlier showing and asks the app proxy for the first page. Each
 * page comes back as an ON_CACULATE_BOARD_SUM_SCORE notification: its rows are appended to
 * _rankingListData, the list count is raised to match, and the viewer's own entry is drawn into
 * the separate _myRank item. Pulling the list up asks for the next page, starting at the number of
 * rows already held.
 */
using System;
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;



namespace Scripts.Hotfix
{
    [View("PopupRankingList.ChuangGuanSai", 0)]
    public class PopupRankingListMediator : VeryMediator
    {
        private GComponent _mainView;
        private GList _rankingList;
        private RankingListWidget _rankingListWidget;

        /// <summary>
        /// Holds every row received since the last OnRegister. The virtual list renderer indexes
        /// straight into it, so numItems must never exceed its count.
        /// </summary>
        private RankingListData _rankingListData = new RankingListData();
        private AppProxy _appProxy;

        /// <summary>
        /// Page size for every request. The next request's offset is the count of rows held: after
        /// two full pages of 30 it starts at 60.
        /// </summary>
        private const int ItemNumPerPage = 30;
        
        public override string MediatorName => nameof(PopupRankingListMediator);
        public override void OnCreate ()
        {
            ViewComponent.MakeFullScreen();
            _mainView = ViewComponent.GetChildAt(0).asCom;
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            var btnClose = _mainView.GetChild("btnClose").asButton;
            btnClose.onClick.Set(() => {
                Hide();
            });
            _rankingList = _mainView.GetChild("rankingList").asList;
            // In virtual mode only the visible rows get display objects, and RenderRankingListItem
            // is called for each index as it scrolls into view.
            _rankingList.SetVirtual();
            _rankingList.itemRenderer = RenderRankingListItem;

            _rankingListWidget = new RankingListWidget(_rankingList);
            // Pulling up past the bottom fetches the next page through OnListPullUpToRefresh.
            _rankingListWidget.OnPullUpToRefreshListener = OnListPullUpToRefresh;

            _myRank = _mainView.GetChild("myRank");
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);

            // Rows and the item count are cleared before the first request, so a reopened popup
            // never shows rows from its previous showing.
            _rankingListData.allUserScoreDatas.Clear();
            _rankingList.numItems = 0;
            _rankingListWidget.ResetFooter();
            // The first request starts at offset 0 and is not awaited. Its rows are added only
            // when the notification arrives.
            _appProxy.RequestRankingList(_appProxy.UserId, CGSData.CGSSubjectID, 1, "calculateBoardSum", 0, ItemNumPerPage, -1, -1);
        }

        private void RenderRankingListItem(int index, GObject item)
        {
            // index is in the range 0 to numItems - 1, and numItems is set from this list's count
            // in AddData.
            var rankData = _rankingListData.allUserScoreDatas[index];
            RenderRankingItem(item, rankData);
        }

        private void RenderRankingItem(GObject item, UserRankScoreData rankData)
        {
            var cupController = item.asCom.GetController("cup");
            var selfController = item.asCom.GetController("isSelf");
            // Ranks 1 to 3 get the gold, silver and copper cup pages. Any other rank, including 0
            // or a negative value, gets "normal".
            if (rankData.rank == 1)
            {
                cupController.SetSelectedPage("gold");
            }
            else if (rankData.rank == 2)
            {
                cupController.SetSelectedPage("silver");
            }
            else if (rankData.rank == 3)
            {
                cupController.SetSelectedPage("copper");
            }
            else
            {
                cupController.SetSelectedPage("normal");
            }

            var isSelf = rankData.userId == _appProxy.UserId;
            selfController.SetSelectedPage(isSelf? "true" : "false");
            string userName = rankData.userName;
            string userAvatar = rankData.userAvatar;
            // For the viewer's own row, the name and avatar come from the app proxy's current
            // profile, not from the server row.
            if (isSelf)
            {
                userName = _appProxy.UserInfo.childNickname;
                userAvatar = _appProxy.Avatar;
            }
            item.asCom.GetChild("labName").asTextField.text = userName;

            // A null or empty avatar falls back to the proxy's default head icon.
            var userAvatarTmp = string.IsNullOrEmpty(userAvatar) ? _appProxy.DefaultHeadIcon : userAvatar;
            item.asCom.GetChild("avatar").asLoader.url = userAvatarTmp;
            
            item.asCom.GetChild("labScore").asTextField.text = I18NEx.Str("Score").Format(rankData.score);
            // A rank of 0 or less is shown as "-". For example, rank -1 shows "-", and rank 12
            // shows "12".
            var rank = rankData.rank > 0 ? rankData.rank.ToString() : "-";
            item.asCom.GetChild("labRank").asTextField.text = rank;
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }

        private static readonly string[] notificationInterests = new string[] {
            "ON_CACULATE_BOARD_SUM_SCORE",
        };
        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        private void AddData(RankingListData rankingData)
        {
            // The footer is reset before the null check, so the loading footer is cleared even
            // when no data came back.
            _rankingListWidget.ResetFooter();
            if (rankingData == null)
            {
                UnityEngine.Debug.Log("rankingData is null");
                return;
            }

            foreach (var userScoreData in rankingData.allUserScoreDatas)
            {
                _rankingListData.allUserScoreDatas.Add(userScoreData);
            }

            bool isBottom = _rankingList.scrollPane.isBottomMost;
            // Raising numItems makes the virtual list render the new indices.
            _rankingList.numItems = _rankingListData.allUserScoreDatas.Count;
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "ON_CACULATE_BOARD_SUM_SCORE":
                    // The body must be a RankingListData or null, or the cast throws.
                    var rankingListData = (RankingListData)notification.Body;
                    AddData(rankingListData);
                    // AddData's null check does not cover this call, so the body is checked here too.
                    if (rankingListData != null)
                    {
                        RenderMyselfRank(rankingListData.myScoreData);
                    }
                    break;
            }
        }

        private async void OnListPullUpToRefresh()
        {
            var index = _rankingListData.allUserScoreDatas.Count;
            // Only failure is handled here. A successful page reaches the list through
            // HandleNotification.
            var success = await _appProxy.RequestRankingList(_appProxy.UserId, CGSData.CGSSubjectID, 1, "calculateBoardSum", index, ItemNumPerPage, -1, -1);
            if (!success)
            {
                _rankingListWidget.ResetFooter();
                return;
            }
        }

        private GObject _myRank;
        /// <summary>
        /// Reuses the row renderer for the pinned entry, then replaces the "true"/"false" page that
        /// RenderRankingItem set with "top".
        /// </summary>
        private void RenderMyselfRank(UserRankScoreData rankData)
        {
            RenderRankingItem(_myRank, rankData);

            _myRank.asCom.GetController("isSelf").SetSelectedPage("top");
        }
    }
}
