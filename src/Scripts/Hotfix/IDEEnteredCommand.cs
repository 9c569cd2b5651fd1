using System;
using VeryFS.Framework.Runtime.MVC;
using PureMVC.Interfaces;
using Scripts.Application;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// Runs on entering the block-coding editor: opens the project window, handles review mode, and
    /// fetches hint settings.
    /// </summary>
    public class IDEEnteredCommand : VeryCommand
    {
        public override void Execute(INotification notification)
        {
            ExecuteAsync(notification);
        }

        private async void ExecuteAsync(INotification notification)
        {
            Scratch2DProxy mainProxy = (Scratch2DProxy) Facade.RetrieveProxy("Scratch2DProxy");
            ChapterItem chapter = mainProxy.GetCurrentChapter();
            ChapterItemProjectInfo projectInfo = chapter.info as ChapterItemProjectInfo;
            // Manually graded projects open in SUBMIT mode; every other correctType opens in EDIT
            // mode.
            var mode = projectInfo.correctType == "MANUAL"
                ? ScratchIDEProxy.IDEMode.SUBMIT
                : ScratchIDEProxy.IDEMode.EDIT;
            
            var param = new PopupScratch2DMorton.PopupScratch2DMortonParam(true, projectInfo.name, mode, null);
            // The window is not awaited, so the code below runs while it is still opening.
            Facade.ShowWindowAsync("PopupScratch2DMorton.Morton", new object[] { param }, false);

            ScratchIDEProxy.ClickStartCount = 0;

            switch (mainProxy.LearningType)
            {
                case ELearningType.NORMAL:
                    NormalLearning();
                    break;
                case ELearningType.REVIEW:
                    // Short delay so the review-choice popup appears after the project window has
                    // started showing.
                    await FSTask.Delay(100);
                    // Not awaited, so the hint request below can run before the learner picks a
                    // review type.
                    ReviewLearning();
                    break;
            }

            if (mainProxy.IsPromptOpen)
                RequestPromptCfg();
        }

        //正常学习
        private void NormalLearning()
        {
        }


        //复习
        private async void ReviewLearning()
        {
            Scratch2DProxy mainProxy = (Scratch2DProxy)Facade.RetrieveProxy("Scratch2DProxy");
            // The choice is asked only once; a type already set skips the popup.
            if (mainProxy.ReviewType == EReviewType.NONE)
            {
                int res = await Facade.ShowWindowAsync("PopupSelectReviewType.Scratch");
                mainProxy.ReviewType = (EReviewType)res;

                // Choosing restart re-sends the current chapter to start it over.
                if (mainProxy.ReviewType == EReviewType.RESTART)
                {
                    ChapterItem chapter = mainProxy.GetCurrentChapter();
                    SendNotification("CMD_START_CHAPTER", chapter);
                }
            }
        }


        private void RequestPromptCfg()
        {
            Scratch2DProxy mainProxy = (Scratch2DProxy) Facade.RetrieveProxy("Scratch2DProxy");
            // Repeats the caller's check so this method stays correct if called from elsewhere.
            if (!mainProxy.IsPromptOpen)
                return;

            ChapterItem chapter = mainProxy.GetCurrentChapter();
            UnitItemMoton unit = mainProxy.SelectedUnit;
            ChapterItemProjectInfo projectInfo = chapter.info as ChapterItemProjectInfo;
            AppProxy appProxy = (AppProxy) Facade.RetrieveProxy("AppProxy");

            appProxy.GetProjectPromptConfig(appProxy.UserId, unit.classId, projectInfo.id, unit.unitId);
        }
    }
}
