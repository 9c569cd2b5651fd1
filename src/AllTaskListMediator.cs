/*
 * Shows a full-screen popup that lists the course's chapters as tasks. OnCreate finds the popup's
 * child components once and wires the list renderer and the buttons. OnRegister then rebuilds
 * taskItems from the Scratch2DProxy chapter data and learning progress, and links each row to its
 * neighbours' lock state. Setting the list count makes FairyGUI draw each row through
 * RenderTaskItem. Clicking an unlocked row that is not current sends CMD_START_CHAPTER;
 * SWITCH_CHAPTER and EXIT_SCRATCH_COURSE notifications hide the popup after a tracking call.
 */
using Scripts.Application.Models;
using FairyGUI;
using Hotfix;
using LitJson;
using System.Collections.Generic;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;
using VeryFS.Framework.Runtime;
using unity = UnityEngine;

[View("PopupTask.Scratch")]
public class AllTaskListMediator : VeryMediator
{
    public override string MediatorName => "AllTaskListMediator";

    private FairyGUI.GList taskList;
    private Scratch2DProxy mainProxy;
    
    private FairyGUI.Transition showAnim;
    private FairyGUI.Transition hideAnim;
    
    /// <summary>
    /// Rows shown by taskList, one per list index, rebuilt on every registration so RenderTaskItem
    /// can index it directly.
    /// </summary>
    private List<TaskItem> taskItems = new List<TaskItem>();
    private bool loading = false;

    public override void OnCreate()
    {
        HotLog.Info("OnCreate "+this.MediatorName);

        ViewComponent.MakeFullScreen();
        mainProxy = (Scratch2DProxy)Facade.RetrieveProxy(nameof(Scratch2DProxy));
        var pop = (PopupWindow)ViewComponent;
        // Assigns an empty show-animation handler; the visible entrance comes from the content's
        // "show" transition, which OnRegister plays.
        pop.onShowAnimation = delegate(PopupWindow popupWindow)
        {
        };

        // Child lookups expect a fixed hierarchy: content at index 0, then taskPanel, then
        // taskList and list. A missing name gives null and the following asCom or asList access
        // throws.
        var content = pop.GetChildAt(0).asCom;

        var panel = content.GetChild("taskPanel").asCom;

        var taskListPanel = panel.GetChild("taskList").asCom;

        this.taskList = taskListPanel.GetChild("list").asList;
        this.taskList.itemRenderer = RenderTaskItem;
        
        var closeBtn = panel.GetChild("btnClose").asButton;
        closeBtn.onClick.Add(OnClickClose);
        
        var minimizeBtn = panel.GetChild("btnMinimize").asButton;
        minimizeBtn.visible = true;
        minimizeBtn.onClick.Add(OnClickMinimize);
        
        var exitBtn = panel.GetChild("btnExitClass").asButton;
        exitBtn.onClick.Add(OnClickExitClass);

        showAnim = content.GetTransition("show");
        hideAnim = content.GetTransition("hide");

        var mask = content.GetChild("mask");
        mask.onClick.Add(OnClickClose);
    }

    public override void OnRegister(params object[] args)
    {
        HotLog.Info("OnRegister "+this.MediatorName);
        
        showAnim.Play();
        loading = false;
        
        var chapterData = this.mainProxy.ChaptersData;
        var currentChapter = this.mainProxy.GetCurrentChapter();
        var unlockChapter = this.mainProxy.GetNextChapter();
        
        HotLog.Info("chapterData.chapters.Count " + chapterData.chapters.Count);

        // Index of the current chapter's row in taskItems; it stays 0 when no visible chapter is
        // current, so the list scrolls to the first row.
        int targetIndex = 0;
        
        taskItems.Clear();
        foreach (var chapterItem in chapterData.chapters)
        {
            if (chapterItem.hide)
            {
                continue;
            }

            // Cartoon chapters that are not PROJECT or EXAM get an extra type 0 row before their
            // main row. It shares the chapter's unlock state but is never marked current.
            if (chapterItem.itemType != "PROJECT" && chapterItem.itemType != "EXAM")
            {
                if (chapterItem.IsCartoonChapter())
                {
                    var cartoonItem = new TaskItem()
                    {
                        chapter = chapterItem,
                        isUnlock = mainProxy.LearningProgressData.IsFinished(chapterItem.id) || unlockChapter.id == chapterItem.id,
                        isCurrent = false,
                        type = 0
                    };
                    taskItems.Add(cartoonItem);
                }
            }

            var task = new TaskItem()
            {
                chapter = chapterItem,
                isUnlock = mainProxy.LearningProgressData.IsFinished(chapterItem.id) || unlockChapter.id == chapterItem.id,
                isCurrent = currentChapter.id == chapterItem.id
            };
            
            // The type value picks the row's "type" controller page: 4 for PROJECT, 3 for EXAM, 1
            // for a cartoon chapter, 2 otherwise, and 0 for the extra row above.
            if(chapterItem.itemType == "PROJECT")
                task.type = 4;
            else if(chapterItem.itemType == "EXAM")
                task.type = 3;
            else
                task.type = chapterItem.IsCartoonChapter() ? 1 : 2;
        
            // Read before Add, so it equals this row's position, counting any cartoon row added
            // just before it. Example: with rows [cartoon A, A, B] and B current, targetIndex is
            // 2.
            if (task.isCurrent)
            {
                targetIndex = taskItems.Count;
            }
            
            taskItems.Add(task);

            
        }

        // Links each row to its neighbours: 0 means none (first or last row), 1 means locked and 2
        // means unlocked. preStatus uses this row's own lock state, and nextStatus uses the next
        // row's. Example: unlocked, unlocked, locked gives pre 0,2,1 and next 2,1,0.
        for (int i = 0; i < taskItems.Count; i++)
        {
            if (i == 0)
            {
                taskItems[i].preStatus = 0;
            }
            else
            {
                taskItems[i].preStatus = taskItems[i].isUnlock ? 2 : 1;
            }

            if (i == taskItems.Count - 1)
            {
                taskItems[i].nextStatus = 0;
            }
            else
            {
                taskItems[i].nextStatus = taskItems[i + 1].isUnlock ? 2 : 1;
            }
        }
        
        // numItems is set after taskItems is complete, because the list renders rows by index from
        // it; scrolling follows so the target row exists.
        this.taskList.numItems = taskItems.Count;
        this.taskList.ScrollToView(targetIndex);
    }

    public override string[] ListNotificationInterests()
    {
        return notificationInterests;
    }
    
    public override void HandleNotification(INotification notification)
    {
        HotLog.Trace("{0}.HandleNotification()", this.MediatorName);

        switch (notification.Name)
        {
            case "SWITCH_CHAPTER":
                mainProxy.TrackLearningContent("switch_task");
                ((PopupWindow)ViewComponent).Hide();
                break;
            case "EXIT_SCRATCH_COURSE":
                mainProxy.TrackLearningContent("exit_classroom");
                ((PopupWindow)ViewComponent).Hide();
                break;
        }
    }

    private void RenderTaskItem(int index, FairyGUI.GObject item)
    {
        var itemData = taskItems[index];
        itemData.RenderItem((item as FairyGUI.GComponent), () =>
        {
            OnClickItem(itemData);
        });
    }

    private async void OnClickItem(TaskItem item)
    {
        // Locked rows, the current chapter and clicks while loading is set are ignored. Otherwise
        // the chapter is sent as the body of CMD_START_CHAPTER and the popup hides.
        if (!item.isUnlock || item.isCurrent || loading)
        {
            return;
        }
        
        loading = true;
        VeryFacade.Instance.SendNotification("CMD_START_CHAPTER", item.chapter);
        ((PopupWindow)ViewComponent).Hide();

        loading = false;
    }

    /// <summary>
    /// Waits 500 ms after starting the hide transition, so the transition can play before the popup
    /// is hidden.
    /// </summary>
    private async void OnClickClose()
    {
        hideAnim.Play();
        await FSTask.Delay(500);
        ((PopupWindow)ViewComponent).Hide();
    }
    
    private void OnClickMinimize()
    {
        mainProxy.TrackMinimize();
        Platform.PlatformUtils.MinimizeWindow();
    }
    
    /// <summary>
    /// Runs in sequence: save the chapter work, track, close the IM view, announce the exit, and
    /// await the change to the "main" scene. Only then does it hide the popup, navigate back and
    /// clear the resource cache.
    /// </summary>
    private async void OnClickExitClass()
    {
        await mainProxy.SaveChapterWorkAsync();
        mainProxy.TrackLeaveChapter();
        mainProxy.TrackExitClassRoom();
        base.SendNotification(NotificationNames.CLOSE_IM_VIEW);
        VeryFacade.Instance.SendNotification(NotificationNames.EXIT_SCRATCH_COURSE);
        await AppModule.ChangeSceneAsync("main");
        ((PopupWindow)ViewComponent).Hide();
        VeryFacade.Instance.NavigateBack();
        mainProxy.ClearResCache();
    }

    private static readonly string[] notificationInterests =
    {
        NotificationNames.SWITCH_CHAPTER,
        NotificationNames.EXIT_SCRATCH_COURSE,
    };
    
    /// <summary>
    /// One row's view model. OnRegister fills the fields; RenderItem and OnClickItem read them.
    /// </summary>
    private class TaskItem
    {
        public ChapterItem chapter;
        public bool isUnlock;
        public bool isCurrent;
        public int type;
        public int preStatus;
        public int nextStatus;

        public void RenderItem(GComponent item, System.Action clickCallback)
        {
            item.GetController("type").SetSelectedIndex(type);
            // unlockMode page is 2 for the current chapter, 1 for unlocked and 0 for locked;
            // current takes priority over unlocked.
            item.GetController("unlockMode").SetSelectedIndex(isCurrent ? 2 : isUnlock ? 1 : 0);
            item.GetController("preStatus").SetSelectedIndex(preStatus);
            item.GetController("nextStatus").SetSelectedIndex(nextStatus);

            var taskName = chapter.GetChapterName();
            item.GetChild("title").asTextField.text = taskName;
            item.GetChild("itemTitle").asTextField.text = taskName;
            // Only type 1 rows, the cartoon main rows, load an avatar icon, taken from the
            // chapter's video info and passed through WebAPI.AddHttpPrefix.
            if (type == 1)
            {
                var taskInfo = chapter.info as ChapterItemVideoInfo;
                item.GetChild("cartoon").asButton.icon = Scripts.Hotfix.WebAPI.AddHttpPrefix(taskInfo.avatar);
            }
            // onClick.Set replaces any earlier handler, so a row object that is rendered again
            // keeps a single click handler.
            item.onClick.Set(() =>
            {
                clickCallback?.Invoke();
            });
        }
    }
}
