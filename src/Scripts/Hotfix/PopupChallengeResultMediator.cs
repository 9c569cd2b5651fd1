/*
 * Shows the result popup for a challenge level: stars, score, block count and time, bonus points
 * counted up onto the score, personal bests and a paged ranking list. OnRegister takes a
 * ChallengeResult from args[0], resets the view, requests the first ranking page and plays the
 * star animation. ProcessPlusScore then reveals the time and block bonuses and sets _plusFlag,
 * which lets the per-frame Update count _curValue up to _targetValue and, on reaching it, call
 * OnPlusScoreEnd for the full-score effects. Ranking pages arrive as ON_CACULATE_BOARD_SUM_SCORE
 * notifications and are appended to _rankingListData, which backs the virtual list. The buttons
 * hide the popup and send CMD_CHALLENGE_COMPLETE with "next", "retry" or "exit".
 */
using FairyGUI;
using PureMVC.Interfaces;
using Spine;
using Spine.Unity;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupChallengeResult.ChuangGuanSai")]
    public class PopupChallengeResultMediator : VeryMediator
    {
        private GComponent _mainView;
        private GList _rankingList;
        private GLoader3D _starsLoader;
        private GTextField _labTimeHistory;
        private GTextField _labBlockHistory;
        private GTextField _labScore;
        private GTextField _labTime;
        private GTextField _labBlockNum;
        private GTextField _labTimePlus;
        private GTextField _labBlockPlus;

        private ChallengeResult _scoreResult;
        private StarsWidget _starWidget;
        private AppProxy _appProxy;
        private CGSData _cgsData;
        private RankingListWidget _rankingListWidget;
        private Controller _timePlusController;
        private Controller _blockPlusController;

        private static readonly string[] notificationInterests =
        {
            "ON_CACULATE_BOARD_SUM_SCORE"
        };

        /// <summary>
        /// Holds every row received while the popup is open; its count is also the start offset of
        /// the next page request.
        /// </summary>
        private RankingListData _rankingListData = new RankingListData();

        private const int ItemNumPerPage = 30;

        public override string MediatorName => "PopupChallengeResultMediator";

        public override void OnCreate()
        {
            base.ViewComponent.MakeFullScreen();
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            // The view's first child holds the effect loaders, the exit button and "viewBody",
            // which contains everything else.
            var root = base.ViewComponent.GetChildAt(0).asCom;
            _caiDaiLoader3D = root.GetChild("caiDai").asLoader3D;
            _bombLoader3D = root.GetChild("bomb").asLoader3D;
            _mainView = root.GetChild("viewBody").asCom;
            _labTimeHistory = _mainView.GetChild("labTimeHistory").asTextField;
            _labBlockHistory = _mainView.GetChild("labBlockHistory").asTextField;
            _labScore = _mainView.GetChild("labScore").asTextField;
            _labTime = _mainView.GetChild("labTime").asTextField;
            _labBlockNum = _mainView.GetChild("labBlockNum").asTextField;
            _labTimePlus = _mainView.GetChild("labTimePlus").asTextField;
            _labBlockPlus = _mainView.GetChild("labBlockPlus").asTextField;
            _timePlusController = _mainView.GetController("timePlusC");
            _blockPlusController = _mainView.GetController("blockPlusC");
            _starsLoader = _mainView.GetChildByPath("stars.stars").asLoader3D;
            _starWidget = new StarsWidget(_starsLoader);
            _btnNextLevel = _mainView.GetChild("btnNextLevel").asButton;
            _mainView.GetChild("btnPlayAgain").asButton.onClick.Set(OnClickPlayAgain);
            _btnNextLevel.onClick.Set(OnClickNextLevel);
            _rankingList = _mainView.GetChild("rankingList").asList;
            // As a virtual list it renders only visible rows, each by index through
            // RenderRankingListItem, so numItems has to match the number of rows held.
            _rankingList.SetVirtual();
            _rankingList.itemRenderer = RenderRankingListItem;
            _rankingListWidget = new RankingListWidget(_rankingList);
            _rankingListWidget.OnPullUpToRefreshListener = OnListPullUpToRefresh;
            _myRank = _mainView.GetChild("myRank").asCom;
            // The pinned own-rank row uses the "top" page of its isSelf controller;
            // RenderMyselfRank restores that page after each render.
            _myRank.GetController("isSelf").SetSelectedPage("top");
            root.GetChild("btnExit").asButton.onClick.Set(OnClickExit);
        }

        /// <summary>
        /// Clears state that can remain from an earlier opening of this mediator: it stops the
        /// count-up, empties the history labels, hides the bonus markers and makes the cached Spine
        /// effects transparent.
        /// </summary>
        void Reset()
        {
            _plusFlag = false;
            _labBlockHistory.text = "";
            _labTimeHistory.text = "";
            _blockPlusController.SetSelectedPage("false");
            _timePlusController.SetSelectedPage("false");
            if (_caiDaiAnim != null) _caiDaiAnim.Skeleton.A = 0f;
            if (_bombAnim != null) _bombAnim.Skeleton.A = 0f;
        }

        //这个方法在mediator注册时执行
        public override async void OnRegister(object[] args)
        {
            base.OnRegister(args);
            var scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            _cgsData = scratchProxy.GetCGSData();
            // Rows from an earlier opening are dropped before the new request, so new pages are
            // not appended to stale data.
            _rankingListData.allUserScoreDatas.Clear();
            _rankingList.numItems = 0;
            _rankingListData.myScoreData?.Reset();
            // Update runs every frame from here until OnRemove unsubscribes it.
            AppModule.onUpdate += Update;
            Reset();
            // Next level is disabled when the current unit is the last one of the learning level.
            _btnNextLevel.enabled = !_cgsData.IsLastUnit(_cgsData.LearningLevelId, _cgsData.GetLearningUnit().unitId);
            _scoreResult = (ChallengeResult)args[0];
            _curValue = _scoreResult.starScore; //參加過弹窗前积分
            // For example, starScore 80 with bonuses 15 and 5 gives a target of 100, and over a
            // _tweenDuration of 2 a _plusStep of 10 per second.
            _targetValue = _scoreResult.starScore + _scoreResult.timePlusScore + _scoreResult.blockPlusScore;
            _plusStep = (_targetValue - _curValue) / _tweenDuration;
            await _starWidget.Init();
            _labScore.text = _scoreResult.starScore.ToString();
            _labBlockNum.text = _scoreResult.blockNum.ToString() + "块";
            _labTime.text = TimeUtil.FormatTimeStr(_scoreResult.timeCost);
            _starsLoader.visible = false;
            var rankingKey = "calculateBoardMax:" + _cgsData.GetLearningUnit().unitId.ToString();
            // Requests rows from offset 0; the reply comes back as ON_CACULATE_BOARD_SUM_SCORE.
            _appProxy.RequestRankingList(_appProxy.UserId, CGSData.CGSSubjectID, 1, rankingKey, 0, ItemNumPerPage,
                _cgsData.GetLearningUnit().levelId, _cgsData.GetLearningUnit().unitId);
            await FSTask.Delay(350);
            _starsLoader.visible = true;
            // The first star animation shows "3plus" as plain three stars; the "3plus" animation
            // itself plays only after the count-up, in OnPlusScoreEnd.
            var starType = _scoreResult.starType;
            if (starType == "3plus")
            {
                starType = "3";
            }
            _starWidget.PlaySmallStarAnimation(starType);
            AudioUtil.PlaySound("audio/xiaoxingxing.mp3");
            // Not awaited, so the bonus sequence runs on after OnRegister returns.
            ProcessPlusScore(_scoreResult);
        }

        public override void OnRemove()
        {
            base.OnRemove();
            AppModule.onUpdate -= Update;
        }

        private void Hide()
        {
            ((PopupWindow)ViewComponent).Hide();
        }

        private void OnClickNextLevel()
        {
            Hide();
            Facade.SendNotification("CMD_CHALLENGE_COMPLETE", null, "next");
            var scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            scratchProxy.TrackChallenge(true);
        }

        private void OnClickPlayAgain()
        {
            Hide();
            Facade.SendNotification("CMD_CHALLENGE_COMPLETE", null, "retry");
            var scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            scratchProxy.TrackChallenge(false);
        }

        private void OnClickExit()
        {
            Hide();
            Facade.SendNotification("CMD_CHALLENGE_COMPLETE", null, "exit");
        }

        private void RenderRankingListItem(int index, GObject item)
        {
            var rankData = _rankingListData.allUserScoreDatas[index];
            RenderRankingItem(item, rankData);
        }

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        private void AddData(RankingListData rankingData)
        {
            // This runs before the null check, so the footer is reset on every reply.
            _rankingListWidget.ResetFooter();
            if (rankingData == null)
            {
                Debug.Log("rankingData is null");
                return;
            }
            else
            {
                // Rows are appended rather than replaced, so each page follows the ones already
                // shown.
                foreach (var userRankScoreData in rankingData.allUserScoreDatas)
                {
                    _rankingListData.allUserScoreDatas.Add(userRankScoreData);
                }
                _rankingList.numItems = _rankingListData.allUserScoreDatas.Count;
            }
        }

        public override void HandleNotification(INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
            switch (notification.Name)
            {
                case "ON_CACULATE_BOARD_SUM_SCORE":
                    {
                        var rankingData = (RankingListData)notification.Body;
                        AddData(rankingData);
                        // rankingData may be null, as AddData also allows.
                        if (rankingData == null)
                            break;
                        // Each page also refreshes the personal bests and the pinned own-rank row.
                        SetHistoryData(rankingData.myScoreData);
                        RenderMyselfRank(rankingData.myScoreData);
                        break;
                    }
            }
        }

        /// <summary>
        /// ProcessPlusScore sets this to start the count-up in Update; it is cleared when the
        /// target is reached or by Reset.
        /// </summary>
        private bool _plusFlag = false;
        private float _plusStep = 0;
        private int _curValue = 0;
        private int _targetValue = 0;
        /// <summary>
        /// Seconds over which the bonus is counted up; it is used only to derive _plusStep.
        /// </summary>
        private float _tweenDuration = 2;

        private async void ProcessPlusScore(ChallengeResult scoreResult)
        {
            if (scoreResult == null)
                return;
            // The bonus markers appear 1 s after this starts and the count-up 1.75 s later. If
            // neither bonus is above zero, _plusFlag stays false, the score stays at starScore and
            // OnPlusScoreEnd does not run.
            await FSTask.Delay(1000);
            if (scoreResult.timePlusScore > 0)
            {
                _labTimePlus.text = "+" + scoreResult.timePlusScore.ToString();
                _timePlusController.SetSelectedPage("true");
            }
            if (scoreResult.blockPlusScore > 0)
            {
                _labBlockPlus.text = "+" + scoreResult.blockPlusScore.ToString();
                _blockPlusController.SetSelectedPage("true");
            }
            if (scoreResult.timePlusScore > 0 || scoreResult.blockPlusScore > 0)
            {
                await FSTask.Delay(1750);
                _plusFlag = true;
                AudioUtil.PlaySound("audio/numberIncrease.mp3");
            }
        }

        private async void OnPlusScoreEnd()
        {
            if (_scoreResult.starType == "3plus")
            {
                _starWidget.PlaySmallStarAnimation(_scoreResult.starType);
                AudioUtil.PlaySound("audio/manfen.mp3");
                // The Spine effects are loaded once and kept for later openings, where Reset hides
                // them through their alpha.
                if (_caiDaiAnim == null)
                    _caiDaiAnim = await LoadSpine(_caiDaiLoader3D, "prefab/CaiDai.prefab");
                if (_bombAnim == null)
                    _bombAnim = await LoadSpine(_bombLoader3D, "prefab/CaiDaiBomb.prefab");
                if (_caiDaiAnim != null)
                {
                    _caiDaiAnim.AnimationState.ClearTrack(0);
                    _caiDaiAnim.AnimationState.SetAnimation(0, "animation1", false);
                    // The animation starts while the skeleton is still transparent and is shown 50
                    // ms later.
                    await FSTask.Delay(50);
                    _caiDaiAnim.Skeleton.A = 1f;
                }
                if (_bombAnim != null)
                {
                    _bombAnim.AnimationState.ClearTrack(0);
                    _bombAnim.AnimationState.SetAnimation(0, "duogebao", false);
                    await FSTask.Delay(50);
                    _bombAnim.Skeleton.A = 1f;
                }
            }
        }

        private void Update()
        {
            if (_plusFlag)
            {
                if (_curValue < _targetValue)
                {
                    // Each call adds fixedDeltaTime * _plusStep, at least 1, cut to an int. With
                    // _plusStep 10 and fixedDeltaTime 0.02 the product is 0.2, so 1 is added per
                    // frame; a step of 2.7 adds 2. The rise is counted per Update call, not per
                    // elapsed second.
                    float step = Mathf.Max(1, Time.fixedDeltaTime * _plusStep);
                    _curValue += (int)step;
                    // An overshoot is clamped to the target, and OnPlusScoreEnd runs once because
                    // _plusFlag is cleared first.
                    if (_curValue >= _targetValue)
                    {
                        _plusFlag = false;
                        _curValue = _targetValue;
                        OnPlusScoreEnd();
                    }
                    _labScore.text = _curValue.ToString();
                }
            }
        }

        private void OnListPullUpToRefresh()
        {
            var rankingKey = "calculateBoardMax:" + _cgsData.GetLearningUnit().unitId.ToString();
            // The next page starts after the rows already held: with 30 rows, start is 30.
            var start = _rankingListData.allUserScoreDatas.Count;
            _appProxy.RequestRankingList(_appProxy.UserId, CGSData.CGSSubjectID, 1, rankingKey, start, ItemNumPerPage,
                _cgsData.GetLearningUnit().levelId, _cgsData.GetLearningUnit().unitId);
        }

        private void SetHistoryData(UserRankScoreData myScoreData)
        {
            // A value of -1 or less means no record, and the label then stays empty as Reset left
            // it.
            if (myScoreData.minBlockNum > -1)
            {
                _labBlockHistory.text = I18NEx.Str("UsedBlockCount").Format(myScoreData.minBlockNum);
            }
            if (myScoreData.minTimeCost > -1)
            {
                _labTimeHistory.text = "(" + TimeUtil.FormatTimeStr(myScoreData.minTimeCost) + ")";
            }
        }

        /// <summary>
        /// Loads a Spine prefab, instantiates it and wraps it in loader3D, scaled so its larger
        /// side spans the width of the loader's parent.
        /// </summary>
        private async FSTask<SkeletonAnimation> LoadSpine(GLoader3D loader3D, string spinePrefab)
        {
            var loader = AssetLoader.StartLoad(spinePrefab);
            var asset = await loader.WaitForCompletion();
            var go = asset as GameObject;
            asset = null;
            var s = Object.Instantiate(go);
            var stageCamera = StageCamera.main.GetComponent<StageCamera>();
            // Renderer bounds in world units become pixels through the stage camera: 2 by 1 units
            // at 0.01 units per pixel gives 200 by 100.
            var localBound = s.GetComponent<MeshRenderer>().bounds.size;
            localBound /= stageCamera.unitsPerPixel;
            if (localBound.x != 0 && localBound.y != 0)
            {
                // Continuing the example, a parent 400 px wide gives a factor of 2, and the wrap
                // size becomes 400 by 200 divided by UIContentScaler.scaleFactor.
                var factor = loader3D.parent.width /
                             Mathf.Max(localBound.x, localBound.y);
                localBound = localBound *
                             factor /
                             UIContentScaler.scaleFactor;
                //處理FairyGUI嵌套的情況
                var parentScale = GRoot.inst.displayObject.cachedTransform.parent.lossyScale;
                // The factor is divided by the lossy scale of the UI root's parent so the instance
                // is not scaled twice.
                s.transform.localScale = new Vector3(factor / parentScale.x, factor / parentScale.y, 1);
            }
            // If the width or height is zero, the instance keeps its prefab scale and is wrapped
            // at its raw pixel size.
            loader3D.SetWrapTarget(s, true, (int)localBound.x, (int)localBound.y);
            var skeletonAnimation = s.GetComponent<SkeletonAnimation>();
            return skeletonAnimation;
        }

        private void RenderRankingItem(GObject item, UserRankScoreData rankData)
        {
            var cupController = item.asCom.GetController("cup");
            var isSelfController = item.asCom.GetController("isSelf");
            // Ranks 1 to 3 get gold, silver and copper cups; every other rank, including 0 or a
            // negative one, gets "normal".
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
            isSelfController.SetSelectedPage(isSelf ? "true" : "false");
            var userName = rankData.userName;
            var userAvatar = rankData.userAvatar;
            // For the user's own row, the current nickname and avatar from AppProxy replace the
            // values in the ranking data.
            if (isSelf)
            {
                userName = _appProxy.UserInfo.childNickname;
                userAvatar = _appProxy.Avatar;
            }
            item.asCom.GetChild("labName").asTextField.text = userName;
            // A null or empty avatar falls back to the default head icon.
            var headUrl = string.IsNullOrEmpty(userAvatar) ? _appProxy.DefaultHeadIcon : userAvatar;
            item.asCom.GetChild("avatar").asLoader.url = headUrl;
            item.asCom.GetChild("labScore").asTextField.text = I18NEx.Str("Score").Format(rankData.score);
            item.asCom.GetChild("labRank").asTextField.text = rankData.rank.ToString();
            var starWidget = item.asCom.GetChild("starWidget").asCom;
            var starController = starWidget.GetController("star");
            var state = CGSData.GetLevelItemState(rankData.starType);
            // The controller index is one less than the state value, so state 1 selects page 0.
            starController.selectedIndex = (int)state - 1;
        }

        private void RenderMyselfRank(UserRankScoreData rankData)
        {
            RenderRankingItem(_myRank, rankData);
            // RenderRankingItem sets isSelf to "true" or "false", and this switches the pinned row
            // back to "top".
            _myRank.GetController("isSelf").SetSelectedPage("top");
        }

        private GButton _btnNextLevel;
        private GLoader3D _caiDaiLoader3D;
        private GLoader3D _bombLoader3D;
        private SkeletonAnimation _caiDaiAnim;
        private SkeletonAnimation _bombAnim;
        private GComponent _myRank;
    }
}
