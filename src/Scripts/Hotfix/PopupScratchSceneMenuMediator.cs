/*
 * Builds the chapter-jump popup for the selected course: each visible chapter becomes a list
 * button that starts it when unlocked or shows a locked hint. OnCreate must run first, since it
 * caches the list, the Scratch2DProxy and its chapter list, which OnRegister then reads to fill
 * the list each time the popup opens. Unlock state, the current-chapter marker and the video
 * marker all come from the proxy's progress data. No notifications are subscribed.
 */
using FairyGUI;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupSceneMenu.Scratch", 0)]
    public class PopupScratchSceneMenuMediator : VeryMediator
    {
        Scratch2DProxy scratchProxy;

        List<ChapterItem> chapterData;

        GList sceneJumperGList;

        private PopupWindow Window => ViewComponent as PopupWindow;

        public override string MediatorName => "PopupSceneMenuMediator";


        public override void OnCreate()
        {
            sceneJumperGList = Window.contentPane.GetChild("sceneJumpers").asList;
            scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            chapterData = scratchProxy.ChaptersData.chapters;
            var closeBtn = Window.contentPane.GetChild("closeButton").asButton;
            closeBtn.onClick.Add(() =>
            {
                scratchProxy.TrackClickReturnClass();
            });
        }

        public override void OnRegister(object[] args)
        {
            Window.contentPane.GetChild("title").text = scratchProxy.SelectedCourse.name;

            // Pooled items from an earlier opening are returned first, so reopening the popup
            // rebuilds the list rather than appending to it.
            sceneJumperGList.RemoveChildrenToPool();
            // Counts only the chapters actually added, so hidden chapters do not shift the arrow
            // pattern.
            int index = 0;
            foreach (var chapterItem in chapterData)
            {
                if (chapterItem.hide)
                    continue;
                var itemObj = sceneJumperGList.AddItemFromPool();
                InitItemOldScratch(chapterItem, itemObj);
                // Items at the start of each row get no arrow: with columnCount 3, positions 0, 3
                // and 6 hide it and 1, 2, 4 and 5 show it.
                if (index % sceneJumperGList.columnCount == 0)
                {
                    itemObj.asCom.GetController("showArrow").SetSelectedPage("false");
                }
                else
                {
                    itemObj.asCom.GetController("showArrow").SetSelectedPage("true");
                }
                index++;
            }
            scratchProxy.TrackClickTaskList();
        }

        public override void OnRemove()
        {
            HotLog.Trace("{0}.OnRemove()", MediatorName);
        }

        static readonly string[] notificationInterests = new string[]
        {
        };

        public override string[] ListNotificationInterests()
        {
            return notificationInterests;
        }

        public override void HandleNotification(PureMVC.Interfaces.INotification notification)
        {
            HotLog.Trace("{0}.HandleNotification()", MediatorName);
        }

        void InitItemOldScratch(ChapterItem chapter, GObject obj)
        {
            if (!string.IsNullOrEmpty(chapter.GetChapterName())) obj.asCom.GetChild("title").text = chapter.GetChapterName();
            // A chapter is unlocked if it is finished or if it is the chapter GetNextChapter(0)
            // returns; all others are grayed.
            if (scratchProxy.LearningProgressData.IsFinished(chapter.id) || scratchProxy.GetNextChapter(0).id == chapter.id)
            {
                obj.asButton.grayed = false;
                // Set, not Add, replaces any handler left on a pooled item from an earlier
                // chapter, so one click never fires two chapter actions.
                obj.asButton.onClick.Set(() =>
                {
                    VeryFacade.Instance.SendNotification("CMD_START_CHAPTER", chapter);
                    Window.Hide();
                });

            }
            else
            {
                obj.asButton.grayed = true;
                obj.asButton.onClick.Set(() =>
                {
                    Facade.ShowHint(I18NEx.Str("LevelLocked"));
                });
            }
            // Page names come from the bool's string form of each comparison.
            obj.asCom.GetController("isNowScene").SetSelectedPage((scratchProxy.CurrentLearningChapterId == chapter.id).ToString());
            obj.asCom.GetController("isVideo").SetSelectedPage((chapter.itemType == "VIDEO").ToString());
        }
    }
}
