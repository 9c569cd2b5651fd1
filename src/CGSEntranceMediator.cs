/*
 * Drives a full-screen level map built from virtual, recycled pages. OnCreate wires the page list,
 * an object pool for level items, and the back, map and score buttons. OnRegister reloads CGS data
 * from Scratch2DProxy, requests ranking data, registers two commands, sets the page count and
 * shows the map name. Each page render returns old level items to the pool, then places a pooled
 * item for every level configured on that page and sets its lock, stars and click handler. It also
 * places _xiaoDraviLix on a matching level. A ranking notification updates the score widget, and a
 * level click is checked before CMD_ENTER_MORTON_UNIT is sent.
 */
using Scripts.Application.Models;
using FairyGUI;
using Hotfix;
using Scripts.Hotfix;
using Scripts;
using Scripts.Application;
using Scripts.Hotfix.Proxies;
using System;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

[View("CGSEntrance.ChuangGuanSai")]
public class CGSEntranceMediator : VeryMediator
{
    public override string MediatorName => nameof(CGSEntranceMediator);
    /// <summary>
    /// Every level item is built from this one resource URL, so all of them are pooled and reused
    /// under the same key.
    /// </summary>
    private const string LevelItemUrl = "ui://ChuangGuanSai/ItemCube";
    
    private FairyGUI.GList _pageList;
    private FairyGUI.GObjectPool _pool;
    private CGSData _cgsData;
    private FairyGUI.GObject _xiaoDraviLix;
    private FairyGUI.GButton _myScoreWidget;
    private AppProxy _appProxy;
    private GComponent _btnSelectMap;
    private Scratch2DProxy mainProxy;
    /// <summary>
    /// Makes the list scroll to the marked level at most once per registration, even though pages
    /// render again while the list scrolls.
    /// </summary>
    private bool _markerScrolled;
    public override void OnCreate()
    {
        HotLog.Info("OnCreate "+this.MediatorName);
        ViewComponent.MakeFullScreen();
        _appProxy = Facade.RetrieveProxy(nameof(AppProxy)) as AppProxy;
        _pool = new GObjectPool((ViewComponent.displayObject as DisplayObject).cachedTransform);
        _xiaoDraviLix = ViewComponent.GetChild("xiaoDraviLix");
        _pageList = ViewComponent.GetChild("pageList").asList;
        // A virtual list creates only the pages needed and recycles their objects, so
        // RenderPageItem must fully reset a page each time. itemProvider chooses each page's
        // component from its config.
        _pageList.SetVirtual();
        _pageList.itemRenderer = RenderPageItem;
        _pageList.itemProvider = PageListItemProvider;
        var btnBack = ViewComponent.GetChild("btnBack").asButton;
        btnBack.onClick.Set(() =>
        {
            this.Facade.NavigateBack();
        });
        _btnSelectMap = ViewComponent.GetChild("btnSelectMap").asButton;
        _btnSelectMap.onClick.Set(async () =>
        {
            await this.Facade.ShowWindowAsync("PopupSelectMap.ChuangGuanSai");
        });
        _myScoreWidget = ViewComponent.GetChild("btnScore").asButton;
        _myScoreWidget.onClick.Set(async () =>
        {
           await this.Facade.ShowWindowAsync("PopupRankingList.ChuangGuanSai");
        });
    }

    public override void OnRegister(params object[] args)
    {
        HotLog.Info("OnRegister "+this.MediatorName);
        _myScoreWidget.GetChild("avatar").asLoader.url = _appProxy.Avatar;
        mainProxy = Facade.RetrieveProxy(nameof(Scratch2DProxy)) as Scratch2DProxy;
        _cgsData = mainProxy.GetCGSData();
        // IsReloadProject is a static flag on CGSData. It is cleared here and again on every level
        // click.
        CGSData.IsReloadProject = false;
        _markerScrolled = false;
        _appProxy.RequestRankingList(_appProxy.UserId, _cgsData.GetLearningSubjectId(), 1, "calculateBoardSum", 0, 1, -1, -1);
        // Setting numItems starts page rendering, so _cgsData and _markerScrolled must already be
        // set above.
        _pageList.numItems = LevelPageConfigData.LevelPageConfigList.Count;
        // These registrations run on every OnRegister; OnClickUnitLevelItem sends
        // CMD_ENTER_MORTON_UNIT.
        VeryFacade.Instance.RegisterCommand("CMD_ENTER_MORTON_UNIT", () => new EnterChallengeUnitCommand());
        VeryFacade.Instance.RegisterCommand("CMD_ENTER_MORTON_CHAPTERS", () => new EnterChallengeChaptersCommand());
        var courseProxy = this.Facade.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
        InitializeMap();
        
    }

    /// <summary>
    /// Turns a page index into a component URL from the page config's ViewName. A null config
    /// yields null, and GetFromPool also returns null for that.
    /// </summary>
    private string PageListItemProvider(int index)
    {
        var cfg = LevelPageConfigData.LevelPageConfigList[index];
        if (cfg == null)
            return null;
        var url = "ui://ChuangGuanSai/" + cfg.ViewName;
        return url;
    }
    
    /// <summary>
    /// Returns null for a null or empty URL. Otherwise it returns an object from the pool, forced
    /// visible before reuse.
    /// </summary>
    public FairyGUI.GObject GetFromPool(string url)
    {
        if (string.IsNullOrEmpty(url))
            return null;
        var item = _pool.GetObject(url);
        if (item != null)
            item.visible = true;
        return item;
    }
    
    private void ReturnToPool(FairyGUI.GObject item)
    {
        _pool.ReturnObject(item);
    }
    
    public FairyGUI.GObject CreateItemFromPool(string url)
    {
        return GetFromPool(url);
    }

    /// <summary>
    /// Rebuilds one page. A LevelItemRoot component is added once per page object and then reused.
    /// All its children go back to the pool before this page's levels are added, so a recycled page
    /// does not keep another page's levels.
    /// </summary>
    private void RenderPageItem(int index, FairyGUI.GObject item)
    {
        var pageCom = item.asCom;
        var itemRoot = pageCom.GetChild("LevelItemRoot");
        if (itemRoot == null)
        {
            itemRoot = UIObjectFactory.NewObject(ObjectType.Component);
            itemRoot.name = "LevelItemRoot";
            pageCom.AddChild(itemRoot);
        }

        var childs = itemRoot.asCom.GetChildren();
        foreach (var child in childs)
        {
            child.RemoveFromParent();
            ReturnToPool(child);
        }

        // The all-finished flag for the learning level is read once per page and used for every
        // level below.
        var isAllFinished = _cgsData.IsAllFinished(_cgsData.LearningLevelId);
        foreach (var level in LevelItemConfigData.LevelItemConfigList)
        {
            // Page ids in the level configs are 1-based, so list index 0 shows levels with PageId
            // 1.
            if (level.PageId != index + 1)
                continue;
            var itemCube = CreateItemFromPool(LevelItemUrl);
            var levelItem = itemCube.asCom;
            itemRoot.asCom.AddChild(levelItem);
            levelItem.SetPosition(level.PosX, level.PosY, 0);
            levelItem.GetChild("labOrder").text = level.ID.ToString();
            // Level IDs are 1-based and item data is indexed from 0, so level 1 reads index 0.
            // Missing data logs an error and skips this level's state and click setup.
            var itemData = _cgsData.GetItemDataByIndex(_cgsData.LearningLevelId, level.ID - 1);
            if (itemData == null)
            {
                Debug.LogErrorFormat("_cgsData itemData is null : index {0}", level.ID - 1);
                continue;
            }

            var itemState = LevelItemState.Locked;
            if (itemData != null)
            {
                itemState = itemData.GetState();
            }
            this.SetLevelItemState(levelItem, level, itemState);
            var littleBtnCube = itemCube.asButton;
            littleBtnCube.onClick.Set(() => 
            {
                OnClickUnitLevelItem(level.ID);
            });
            // && binds tighter than ||, so the marker goes on any zero-star level or, when
            // everything is finished, on the last unit's level. Each match moves the marker again,
            // so the last match rendered wins.
            if (itemState == LevelItemState.ZeroStar || isAllFinished && _cgsData.IsLastUnit(_cgsData.LearningLevelId, itemData.unitId))
            {
                PlaceXiaoDraviLix(levelItem);
                if (!_markerScrolled && level.PosX > 1500)
                {
                    // Levels beyond x 1500 scroll the list once so the marker is in view, e.g. PosX
                    // 1800 scrolls to 300 past the page's start.
                    _markerScrolled = true;
                    _pageList.ScrollToView(index, false, true);
                    _pageList.scrollPane.posX += level.PosX - 1500;
                }
            }
        }
    }

    /// <summary>
    /// orderPos becomes topRight for ViewType 1 and topLeft otherwise. The lock is shown first and
    /// the locked background is indexed by ViewType. Unlocked states hide the lock and pick the
    /// star page as the state value minus one, so a state value of 3 selects star page 2.
    /// </summary>
    private void SetLevelItemState(GComponent levelItem, LevelItemConfigData cfg, LevelItemState state)
    {
        if (levelItem == null || cfg == null)
            return;
        var iconCtrl = levelItem.GetController("orderPos");
        iconCtrl.SetSelectedPage(cfg.ViewType == 1 ? "topRight" : "topLeft");
        var lockCtrl = levelItem.GetController("locked");
        lockCtrl.SetSelectedPage("true");
        var starsCom = levelItem.GetChild("stars").asCom;
        var starsCtrl = starsCom.GetController("star");
        if (state == LevelItemState.Locked)
        {
            var lockedBgCtrl = levelItem.GetController("lockedBg");
            lockedBgCtrl.selectedIndex = cfg.ViewType;
        }
        else
        {
            lockCtrl.SetSelectedPage("false");
            var unlockedBgCtrl = levelItem.GetController("unlockedBg");
            unlockedBgCtrl.selectedIndex = cfg.ViewType;
            starsCtrl.selectedIndex = (int)state - 1;
        }
    }
    
    private static readonly string[] notificationInterests =
    {
        NotificationNames.ON_CACULATE_BOARD_SUM_SCORE,
    };
    public override string[] ListNotificationInterests()
    {
        return notificationInterests;
    }

    public override void HandleNotification(INotification notification)
    {
        HotLog.Trace("{0}.HandleNotification() {1}", MediatorName, notification.Name);
        switch(notification.Name)
        {
            case NotificationNames.ON_CACULATE_BOARD_SUM_SCORE:
                var rankData = notification.Body as RankingListData;
                UpdateMyScoreWidgetScore(rankData.myScoreData);
                break;
        }
    }

    /// <summary>
    /// Checks run in order: CGS data exists, item data exists for the 1-based id, starType is not
    /// "-1", and a unit config exists at the same 0-based index. Each failure shows its own
    /// localized hint and stops.
    /// </summary>
    private async void OnClickUnitLevelItem(int id)
    {
        CGSData.IsReloadProject = false;
        var cgsData = _cgsData;
        if(cgsData == null)
        {
            Facade.ShowHint(I18NEx.Str("CSGHint1"));
            return;
        }
        var itemData = cgsData.GetItemDataByIndex(cgsData.LearningLevelId, id-1);
        if(itemData == null)
        {
            Facade.ShowHint(I18NEx.Str("CSGHint2"));
            return;
        }
        if(itemData.starType == "-1")
        {
            Facade.ShowHint(I18NEx.Str("CSGHint3"));
            return;
        }
        UnitItemMoton unitCfg = null;
        var learningLevel = cgsData.GetLearningLevel();
        if(learningLevel != null)
        {
            unitCfg = learningLevel.GetUnitByIndex(id-1);
        }
        if(unitCfg == null)
        {
            Facade.ShowHint(I18NEx.Str("CSGHint4"));
            return;
        }
        // The unit is stored as current before the notification is sent, so it is already set when
        // CMD_ENTER_MORTON_UNIT is handled.
        _cgsData.SetCurrentUnit(unitCfg);
        SendNotification("CMD_ENTER_MORTON_UNIT", unitCfg);
    }
    
    /// <summary>
    /// Reparents _xiaoDraviLix under the page list container so it moves with the pages. The level
    /// item's position goes from its parent's space to global space and then into container space,
    /// and the marker is centred on the item.
    /// </summary>
    private void PlaceXiaoDraviLix(GObject levelItem)
    {
        ViewComponent.GetController("xiaoDraviLixVisible").SetSelectedPage("true");
        _xiaoDraviLix.displayObject.cachedTransform.SetParent((_pageList.container as DisplayObject).cachedTransform);
        var pos = levelItem.position;
        var pos2 = levelItem.parent.LocalToGlobal(pos);
        var pos3 = (_pageList.container as DisplayObject).GlobalToLocal(pos2);
        _xiaoDraviLix.SetPosition(pos3.x + levelItem.width / 2, pos3.y + levelItem.height / 2, 0);
    }

    private void UpdateMyScoreWidgetScore(UserRankScoreData scoreData)
    {
        // A rank of 0 or below shows the NoRank text; a positive rank fills the Rank template.
        var rank = scoreData.rank > 0 ? I18NEx.Str("Rank").Format(scoreData.rank) : I18NEx.Str("NoRank");
        _myScoreWidget.GetChild("labRank").asTextField.text = rank;
        _myScoreWidget.GetChild("labScore").asTextField.text = scoreData.score.ToString();
    }
    
    private void InitializeMap()
    {
        var mapName = _cgsData.GetMapName(_cgsData.LearningLevelId);
        _btnSelectMap.GetChild("labName").asTextField.text = mapName;
    }
}
