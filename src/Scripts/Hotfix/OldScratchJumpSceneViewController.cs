/*
 * Shows a chapter-picker popup for a Scratch course and returns the chosen chapter through the
 * popup's result. OnCreate finds the list, title and style controller, and OnRegister needs those.
 * OnRegister rebuilds _taskItems from Scratch2DProxy, skipping hidden chapters, and scrolls to the
 * current one. RenderTaskListItem draws each cell from _taskItems by index and stores the chapter
 * id on it. OnClickItem uses that id to set Window.result and hide the popup.
 */
using System.Collections.Generic;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 任务列表
    /// </summary>
    public class OldScratchJumpSceneViewController : MediatorViewController
    {
        private const string TAG = "OldScratchJumpSceneViewController";

        private GList _sceneJumperGList;

        private GTextField txt_sceneName;

        private FairyGUI.Controller mUIStyleCtrl;

        private Scratch2DProxy _scratch2dProxy;

        /// <summary>
        /// Assumes the view is a PopupWindow, since result and Hide are reached through it.
        /// </summary>
        private PopupWindow Window => ViewComponent as PopupWindow;


        /// <summary>
        /// One visible chapter, with its unlock state and whether it is the learner's current
        /// chapter.
        /// </summary>
        private class TaskItem
        {
            public ChapterItem chapter;
            public bool isUnlock;
            public bool isCurrent;
        }

        /// <summary>
        /// Indexes here match list item indexes, not positions in the proxy's chapter list, because
        /// hidden chapters are skipped.
        /// </summary>
        private List<TaskItem> _taskItems = new List<TaskItem>();

        public OldScratchJumpSceneViewController(GComponent view, VeryMediator mediator) : base(view,
            mediator)
        {
        }

        public override void OnCreate()
        {
            GComponent view = Window.contentPane.GetChild("sceneJumpers").asCom;
            _sceneJumperGList = view.GetChild("SceneList").asList;
            _sceneJumperGList.itemRenderer = RenderTaskListItem;
            txt_sceneName = view.GetChild("Title").asTextField;

            mUIStyleCtrl = view.GetController("uiStyle");
        }

        public override void OnRegister(object[] args)
        {
            // Old cells go back to the pool before the rebuild, so a reopened popup starts empty.
            _sceneJumperGList.RemoveChildrenToPool();
            mUIStyleCtrl.selectedIndex = 0;
            _scratch2dProxy = (Scratch2DProxy) Facade.RetrieveProxy("Scratch2DProxy");
            var chapterData = _scratch2dProxy.ChaptersData;
            var curChapter = _scratch2dProxy.GetCurrentChapter();
            var nextChapter = _scratch2dProxy.GetNextChapter(0);

            HotLog.Info($"chapterData.chapters.Count {chapterData.chapters.Count}");

            var currentTaskIdx = 0;

            _taskItems.Clear();
            foreach (var chapter in chapterData.chapters)
            {
                if (chapter.hide)
                {
                    continue;
                }

                var task = new TaskItem();
                task.chapter = chapter;
                // A chapter is unlocked when it is finished or when it is the next chapter. Both
                // curChapter and nextChapter must be non-null here.
                task.isUnlock = _scratch2dProxy.LearningProgressData.IsFinished(chapter.id) ||
                                nextChapter.id == chapter.id;
                task.isCurrent = curChapter.id == chapter.id;
                if (task.isCurrent)
                {
                    // The count before Add is this item's index. With no current chapter, the list
                    // scrolls to item 0.
                    currentTaskIdx = _taskItems.Count;
                }

                _taskItems.Add(task);
            }

            _sceneJumperGList.numItems = _taskItems.Count;
            _sceneJumperGList.ScrollToView(currentTaskIdx);
        }

        public override void OnRemove()
        {
        }


        void RenderTaskListItem(int index, GObject item)
        {
            var task = _taskItems[index];
            var cell = item.asCom;
            // OnClickItem looks up the chapter id stored here.
            cell.data = task.chapter.id;
            cell.onClick.Set(OnClickItem);

                cell.GetController("oldScratch").SetSelectedPage("true");
           
            // Only the item at index 0 gets the "first" page.
            cell.GetController("first").SetSelectedPage(index == 0 ? "true" : "false");

            cell.GetChild("itemName").text = task.chapter.GetChapterName();

            // Locked cells show "locked". Unlocked cartoon chapters use "unlockedfull" and other
            // unlocked chapters use "unlocked".
            var ctrlState = cell.GetController("state");
            if (!task.isUnlock)
            {
                ctrlState.SetSelectedPage("locked");
            }
            else
            {
                if (task.chapter.IsCartoonChapter())
                {
                    ctrlState.SetSelectedPage("unlockedfull");
                }
                else
                {
                    ctrlState.SetSelectedPage("unlocked");
                }
            }


            var ctrlType = cell.GetController("sceneType");
            // Any item type other than PROJECT or EXAM shows as video.
            if (task.chapter.itemType == "PROJECT")
            {
                ctrlType.SetSelectedPage("project");
            }
            else if (task.chapter.itemType == "EXAM")
            {
                ctrlType.SetSelectedPage("exam");
            }
            else
            {
                ctrlType.SetSelectedPage("video");
            }

            // The flag is hidden on the last item only.
            cell.GetChild("flag").visible = index != _taskItems.Count - 1;

            var ctrlNow = cell.GetController("Now");
            // Reset to Not_Now first because cells are reused. For the current item the page shows
            // whether the next item is unlocked: current at index 1 of 3, with index 2 locked,
            // gives Now_Next_Close. A current item in last place gives Now_Last.
            ctrlNow.SetSelectedPage("Not_Now");
            if (task.isCurrent)
            {
                if (index < _taskItems.Count - 1)
                {
                    var nextTask = _taskItems[index + 1];
                    ctrlNow.SetSelectedPage(nextTask.isUnlock ? "Now_Next_Open" : "Now_Next_Close");
                }
                else if (index == _taskItems.Count - 1)
                {
                    ctrlNow.SetSelectedPage("Now_Last");
                }
            }

            if (task.chapter.IsCartoonChapter())
            {
                GComponent iconFull = cell.GetChild("icon_full").asCom;
                if (iconFull != null)
                {
                    // Cartoon chapters are expected to carry ChapterItemVideoInfo, and their
                    // avatar path is given an HTTP prefix.
                    var videoInfo = task.chapter.info as ChapterItemVideoInfo;
                    iconFull.GetChild("icon_full").asLoader.url = WebAPI.AddHttpPrefix(videoInfo.avatar);
                }
            }
        }

        private void OnClickItem(EventContext context)
        {
            // The unboxing cast needs the cell data to hold an int chapter id.
            var chapterId = (int) ((context.sender as GComponent).data);

            TaskItem taskItem = null;
            foreach (var item in _taskItems)
            {
                if (item.chapter.id == chapterId)
                {
                    taskItem = item;
                    break;
                }
            }

            // An id not found in _taskItems closes the popup with result -1.
            if (taskItem == null)
            {
                Debug.LogFormat("{0} chapterItem = null", TAG);
                Window.result = -1;
                (ViewComponent as PopupWindow).Hide();
                return;
            }

            // Only an unlocked chapter that is not the current one closes the popup with its id;
            // any other click does nothing.
            if (taskItem.isUnlock && !taskItem.isCurrent)
            {
                Window.result = chapterId;
                (ViewComponent as PopupWindow).Hide();
            }
        }
    }
}
