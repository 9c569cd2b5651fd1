/*
 * Adds pull-up and mouse-wheel refresh to a FairyGUI list through its scroll pane's footer. The
 * constructor hooks the footer's size changes, the pull-up release and the owner's mouse wheel.
 * Footer controller state 0 is idle, 1 means the footer is pulled past its design height, and 2
 * means refreshing. Releasing in state 1, or wheeling at the bottom in state 0, moves to state 2,
 * locks the footer open, waits one second and invokes OnPullUpToRefreshListener. Nothing here
 * leaves state 2 except ResetFooter, so the listener's owner calls it once the refresh is done.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using TimeUtil = Scripts.Hotfix.TimeUtil;

namespace Scripts.Hotfix
{

public class RankingListWidget
{
    private List<CGSItemData> _datas = new List<CGSItemData>();
    /// <summary>
    /// _contentList must be set before OnCreate, because OnCreate reads the scroll pane and footer
    /// from it.
    /// </summary>
    public RankingListWidget(GList contentList)
    {
        _contentList = contentList;
        OnCreate();
    }

    private GList _contentList = null!;
    protected Controller _headerController = null!;
    protected Controller _footerController = null!;
    protected GComponent _header = null!;
    protected GComponent _footer = null!;
    public Action? OnPullUpToRefreshListener { get; set; } 
    public Action? OnPullDownToRefreshListener { get; set; }

    private void OnCreate()
    {
        _footer = _contentList.scrollPane.footer;
        // The footer's "c1" controller carries the states 0, 1 and 2 used throughout this class.
        _footerController = _footer.GetController("c1");
        _footer.onSizeChanged.Add(OnFooterSizeChanged);

        _contentList.scrollPane.onPullUpRelease.Add(OnPullUpToRefresh);

        // The wheel is hooked on the owner's container, so a wheel at the bottom can still start a
        // refresh when the pane cannot scroll any further.
        _contentList.scrollPane.owner.container.onMouseWheel.Add(OnMouseWheel);
    }

    /// <summary>
    /// Mirrors the footer logic for the header, but leaves states 2 through 6 as they are.
    /// </summary>
    private void OnHeaderSizeChanged()
    {
        if (_headerController.selectedIndex is 2 or 3 or 4 or 5 or 6)
            return;

        if (_header.height > _header.sourceHeight)
            _headerController.selectedIndex = 1;
        else
            _headerController.selectedIndex = 0;
    }

    private void OnFooterSizeChanged()
    {
        // State 2 is kept as it is; states 0 and 1 follow the footer height.
        if (_footerController.selectedIndex == 2)
            return;

        if (_footer.height > _footer.sourceHeight)
            _footerController.selectedIndex = 1;
        else
            _footerController.selectedIndex = 0;
    }

    private bool PullDownReadyToRefresh => _headerController.selectedIndex == 1; 
    private bool PullUpReadyToRefresh => _footerController.selectedIndex == 1; 

    private void SetHeaderRefreshStatus(int value)
    {
        _headerController.selectedIndex = value;
    }

    private void SetFooterRefreshStatus(int value)
    {
        _footerController.selectedIndex = value;
    }

    /// <summary>
    /// Fires on every pull-up release, but acts only in state 1. State 2 is set first, so the size
    /// handler stops changing the state during the one-second wait.
    /// </summary>
    private async void OnPullUpToRefresh()
    {
        if (PullUpReadyToRefresh)
        {
            SetFooterRefreshStatus(2);
            // Keeps the footer open at its full design height while the refresh runs.
            _contentList.scrollPane.LockFooter(_footer.sourceHeight);
            await FSTask.Delay(1000);
            OnPullUpToRefreshListener?.Invoke();
        }
    }

    /// <summary>
    /// Returns the footer to idle and unlocks it. This is the way out of state 2 after a refresh
    /// started by a pull or by the wheel.
    /// </summary>
    public void ResetFooter()
    {
        SetFooterRefreshStatus(0);
        _contentList.scrollPane.LockFooter(0);
    }
    
    public void ResetHeader()
    {
        SetHeaderRefreshStatus(0);
        _contentList.scrollPane.LockHeader(0);
    }
    
    private async void OnPullDownToRefresh()
    {
        if (PullDownReadyToRefresh)
        {
            SetHeaderRefreshStatus(2);
            _contentList.scrollPane.LockHeader(_header.sourceHeight);
            await FSTask.Delay(1000);
            OnPullDownToRefreshListener?.Invoke();
        }
    }

    private void OnMouseWheel(EventContext context)
    {
        if (!_contentList.scrollPane.isBottomMost)
            return;
        
        // Only an idle footer reacts, so wheeling again during a refresh or a pull does not start
        // a second one.
        if(_footerController.selectedIndex != 0)
            return;
            
        var inputEvent = context.inputEvent;
        // Only the sign is used. Any positive delta starts a refresh, whatever its size.
        var wheelDelta = inputEvent.mouseWheelDelta / Stage.devicePixelRatio;
        if (wheelDelta > 0)
        {
            OnWheelToRefresh();
        }
    }
    private async void OnWheelToRefresh()
    {
        if (_footerController.selectedIndex == 0)
        {
            SetFooterRefreshStatus(2);
            _contentList.scrollPane.LockFooter(_footer.sourceHeight);
            await FSTask.Delay(1000);
            OnPullUpToRefreshListener?.Invoke();
        }
    }
}
}
