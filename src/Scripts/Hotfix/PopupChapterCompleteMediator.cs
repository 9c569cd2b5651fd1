/*
 * Shows the popup after a chapter is finished, with the learning progress bar and one of five
 * layouts on the "mode" controller. OnRegister picks the layout: any args means a first unlock,
 * and otherwise the learning type and whether the chapter project is auto-corrected decide.
 * Layouts 0, 2 and 3 hook OnUpdate into late update and run a countdown; layout 2 only closes the
 * popup, while the others start the next chapter when it ends. The buttons open the chapter
 * picker, start the next chapter, or save and leave the course.
 */
using FairyGUI;
using PureMVC.Interfaces;
using UnityEngine;
using VeryFS.Utilities;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    [View("PopupChapterComplete.Scratch")]
    public class PopupChapterCompleteMediator : VeryMediator
    {
        private GTextField countDownLabel;
        private GTextField percentLabel;
        private GProgressBar progressBar;
        private GComponent rootCom;
        private Controller mode;
        /// <summary>
        /// Seconds left; each InitMode method sets it and OnUpdate lowers it.
        /// </summary>
        private float countDownTime = 3.0f;
        private bool updateFlag = true;

        public override string MediatorName => "PopupChapterCompleteMediator";

        public override void OnCreate()
        {
            ((GComponent)ViewComponent).MakeFullScreen();
            rootCom = ViewComponent.GetChildAt(0).asCom;
            countDownLabel = rootCom.GetChild("thickTxt").asTextField;
            percentLabel = rootCom.GetChild("percent").asTextField;
            progressBar = rootCom.GetChild("progress").asProgress;
            // selectChapter and btnReview both hide the popup and open the same jump-scene window.
            rootCom.GetChild("selectChapter").asButton.onClick.Set(() =>
            {
                ((PopupWindow)ViewComponent).Hide();
                Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            });
            rootCom.GetChild("nextChapter").asButton.onClick.Set(() =>
            {
                ((PopupWindow)ViewComponent).Hide();
                var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
                var nextChapter = mainProxy.GetNextChapter(mainProxy.CurrentLearningChapterId);
                // The next chapter is looked up from the current learning chapter id when the
                // button is clicked.
                SendNotification("CMD_START_CHAPTER", nextChapter);
            });
            rootCom.GetChild("btnReview").asButton.onClick.Add(() =>
            {
                ((PopupWindow)ViewComponent).Hide();
                Facade.ShowWindowAsync("PopupScratchJumpScene.Main");
            });
            rootCom.GetChild("btnExit").asButton.onClick.Add(OnClickExitClass);

            mode = rootCom.GetController("mode");
        }

        public override void OnRegister(object[] args)
        {
            var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            var node = mainProxy.GetCurrentChapter();
            // projectInfo is read only when args is null.
            var projectInfo = node.info as ChapterItemProjectInfo;
            var progress = mainProxy.GetLearningProgress();
            progressBar.value = progress;
            percentLabel.text = $"{progress}%";
            //首次解锁
            if (args != null)
            {
                // Any non-null args, even an empty array, picks the unlock layout and skips the
                // checks below.
                InitMode3();
                return;
            }
            if (mainProxy.LearningType == ELearningType.NORMAL)
            {
                if (projectInfo.correctType == "AUTO")
                {
                    InitMode1();
                }
                else
                {
                    InitMode4();
                }
            }
            else
            {
                if (projectInfo.correctType == "AUTO")
                {
                    InitMode2();
                }
                else
                {
                    InitMode5();
                }
            }
        }

        public override void OnRemove()
        {
            // Removing the handler is harmless even if it was never added; only modes 0, 2 and 3
            // subscribe.
            AppModule.onLateUpdate -= OnUpdate;
            updateFlag = false;
        }

        private void OnUpdate()
        {
            if (updateFlag)
            {
                // Layouts 0 and 3 count down from 4: the label shows 3 for the first second, then
                // the seconds left rounded up, so 2.4 shows 3 and 0.3 shows 1.
                countDownTime -= Time.deltaTime;
                //解锁规则
                if (mode.selectedIndex == 2)
                {
                    if (countDownTime < 0)
                    {
                        ((PopupWindow)ViewComponent).Hide();
                        updateFlag = false;
                    }
                    return;
                }

                if (countDownTime < 3)
                {
                    countDownLabel.text = I18NEx.Str("ChapterCountDown").Format(Mathf.CeilToInt(countDownTime));
                    if (countDownTime < 0)
                    {
                        // The flag is cleared before hiding so the next chapter is started only
                        // once.
                        updateFlag = false;
                        ((PopupWindow)ViewComponent).Hide();
                        var mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
                        var nextChapter = mainProxy.GetNextChapter(mainProxy.CurrentLearningChapterId);
                        SendNotification("CMD_START_CHAPTER", nextChapter);
                    }
                }
                else
                {
                    countDownLabel.text = I18NEx.Str("ChapterCountDown").Format(3);
                }
            }
        }

        private void InitMode1()
        {
            AppModule.onLateUpdate += OnUpdate;
            // The extra second keeps the label at 3 for one second before it starts counting down.
            countDownTime = 3.0f + 1.0f;
            updateFlag = true;
            mode.SetSelectedIndex(0);
        }

        private void InitMode2()
        {
            mode.SetSelectedIndex(1);
        }

        //解锁弹窗-直接解锁
        private void InitMode3()
        {
            AppModule.onLateUpdate += OnUpdate;
            countDownTime = 3.0f;
            updateFlag = true;
            mode.SetSelectedIndex(2);
        }

        //解锁弹窗-自动通关
        private void InitMode4()
        {
            AppModule.onLateUpdate += OnUpdate;
            countDownTime = 3.0f + 1.0f;
            updateFlag = true;
            mode.SetSelectedIndex(3);
        }

        //解锁弹窗-手动通关
        private void InitMode5()
        {
            mode.SetSelectedIndex(4);
        }

        private async void OnClickExitClass()
        {
            var mainProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            // The chapter work is saved first, and tracking and leaving wait until the save
            // finishes.
            await mainProxy.SaveChapterWorkAsync();
            mainProxy.TrackLeaveChapter();
            mainProxy.TrackExitClassRoom();
            ((PopupWindow)ViewComponent).Hide();
            // 不要直接删除关闭IM视图，被视图置顶覆盖导致闪烁
            SendNotification("CLOSE_IM_VIEW");
            VeryFacade.Instance.SendNotification("EXIT_SCRATCH_COURSE");
            // 前往主场景不用保存，已经保存到数据库了
            await AppModule.ChangeSceneAsync("main");
            ((PopupWindow)ViewComponent).Hide();
            VeryFacade.Instance.NavigateBack();
            mainProxy.ClearResCache();
        }
    }
}
