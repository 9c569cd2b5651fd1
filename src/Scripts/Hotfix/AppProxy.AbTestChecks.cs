using System.Reflection;
using Dravilix.Morton3D.Player;
using LitJson;
using Scripts.Hotfix.Proxies;
using Scripts.Application.Settings;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The A/B experiment checks of CheckAbTestBatchGroup: each tells whether a batch entry is the
    /// experiment it names.
    /// </summary>
    public partial class AppProxy
    {
        /// <summary>
        /// Applies a batch of experiment results: keeps it as the current batch and runs the
        /// per-experiment mappings of CheckAbTestBatchGroup.
        /// </summary>
        public async FSTask ExecuteAbTest(bool[] batch)
        {
            if (batch != null)
            {
                _abTestBatchResult = batch;
            }
            await CheckAbTestBatchGroup();
        }

        /// <summary>
        /// The field of <see cref="AbTestVariable"/> that holds the local variable of a dynamic
        /// experiment (named like the experiment); false when there is none.
        /// </summary>
        public bool GetDynamicAbVaribleFieldInfo(EABTestBatchType eb, out FieldInfo fieldInfo)
        {
            fieldInfo = typeof(AbTestVariable).GetField(eb.ToString(), BindingFlags.Public | BindingFlags.Instance);
            return fieldInfo != null && fieldInfo.FieldType == typeof(BoolVariable);
        }

        /// <summary>
        /// Called when the configuration-download-area experiment is in the batch: reloads the
        /// version switchers so that their download area follows the new group.
        /// </summary>
        public FSTask CheckSwitchConfigurationDownloadArea()
        {
            HotLog.Info("ABTest switch configuration download area");
            VersionSwitcherSettings.Inst.SwitcherJsonInit();
            return FSTask.CompletedTask;
        }

        /// <summary>Goes back to the start page: the first tab of the home page.</summary>
        public void BackToStartPage()
        {
            Facade.SendNotification(HotEventsEx.EVENT_HOMEPAGE_GOTO, 0);
        }

        /// <summary>
        /// The route that takes a board's answer sheets. The server's route is not known here;
        /// this one sits beside the exam answer routes of <see cref="GameDefines"/>.
        /// </summary>
        public const string UploadAnswerSheetsRoute = "/game/v1/exam/answer-sheets";

        /// <summary>
        /// Uploads the answer sheets of the board in scene <paramref name="sceneId"/>; true when the
        /// server accepts them.
        /// </summary>
        public async FSTask<bool> UploadAnswerSheets(QuestionBank.AnswerSheets answerSheets, int sceneId)
        {
            var body = new JsonData();
            body["userId"] = UserId;
            body["sceneId"] = sceneId;
            var sheets = new JsonData();
            sheets.SetJsonType(JsonType.Array);
            foreach (var student in answerSheets.students)
            {
                foreach (var answer in student.answers)
                {
                    var item = new JsonData();
                    item["questionId"] = student.question.id;
                    item["type"] = answer.type.ToString();
                    item["value"] = answer.value ?? string.Empty;
                    if (answer is StudentAnswer.CppData cpp)
                    {
                        item["runningCount"] = cpp.runningCount_;
                        item["runningTime"] = cpp.runningTime;
                        item["textCode"] = cpp.workspace?.textCode ?? string.Empty;
                        item["blocklyCode"] = cpp.workspace?.blocklyCode ?? string.Empty;
                    }
                    sheets.Add(item);
                }
            }
            body["answers"] = sheets;
            var url = GameDefines.API_LuendApiHost + UploadAnswerSheetsRoute;
            var result = await AppWebAPI.RequestAsync(url, HttpMethodType.POST, AppWebAPI.API_GameServerHost, body.ToJson(), true, true);
            return HomeWorkProxy.IsSuccess(result);
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the ConfigDownloadAreaSwitcher experiment.</summary>
        private static bool CheckIsNecessaryToCallConfigDownloadAreaSwitcher(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.ConfigDownloadAreaSwitcher;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the NewHomeArea experiment.</summary>
        private static bool CheckIsNewArea(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.NewHomeArea;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the Gold experiment.</summary>
        private static bool CheckIsHitGoldExperiment(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.Gold;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the UseLotteryApi experiment.</summary>
        private static bool CheckIsUseLottery(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.UseLotteryApi;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableMultiTouch experiment.</summary>
        private static bool CheckIsEnableMultiTouch(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableMultiTouch;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableCppLocalCompilation experiment.</summary>
        private static bool CheckIsEnableCppLocalCompilation(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableCppLocalCompilation;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableFilterExternalKeyboard experiment.</summary>
        private static bool CheckIsEnableFilterExternalKeyboard(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableFilterExternalKeyboard;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableProductCoursePageOld experiment.</summary>
        private static bool CheckIsEnableProductCoursePageOld(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableProductCoursePageOld;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableProductCoursePageNew experiment.</summary>
        private static bool CheckIsEnableProductCoursePageNew(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableProductCoursePageNew;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableJumpToLearningByOutClass experiment.</summary>
        private static bool CheckIsEnableJumpToLearningByOutClass(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableJumpToLearningByOutClass;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableJumpInitPathByOutClass experiment.</summary>
        private static bool CheckIsEnableJumpInitPathByOutClass(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableJumpInitPathByOutClass;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableJumpInitPathByOutClassUseCache experiment.</summary>
        private static bool CheckIsEnableJumpInitPathByOutClassUseCache(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableJumpInitPathByOutClassUseCache;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableJumpInitPathByOutClassActivityUseCache experiment.</summary>
        private static bool CheckIsEnableJumpInitPathByOutClassActivityUseCache(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableJumpInitPathByOutClassActivityUseCache;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableExamSteps experiment.</summary>
        private static bool CheckIsEnableExamSteps(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableExamSteps;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableModeChange experiment.</summary>
        private static bool CheckIsEnableModeChange(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableModeChange;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableQuestionItemV2 experiment.</summary>
        private static bool CheckIsEnableQuestionItemV2(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableQuestionItemV2;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableQuestionItemV2V2 experiment.</summary>
        private static bool CheckIsEnableQuestionItemV2V2(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableQuestionItemV2V2;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableExamPaperSettings experiment.</summary>
        private static bool CheckIsEnableExamPaperSettings(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableExamPaperSettings;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the AnswerFilterV2 experiment.</summary>
        private static bool CheckAnswerFilterV2(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.AnswerFilterV2;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the SkipClassUseHomeEntrance experiment.</summary>
        private static bool CheckSkipClassUseHomeEntrance(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.SkipClassUseHomeEntrance;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the SkipClassAB experiment.</summary>
        private static bool CheckSkipClassAB(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.SkipClassAB;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the ProductClassEnableProductsInfoV2 experiment.</summary>
        private static bool CheckProductClassEnableProductsInfoV2(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.ProductClassEnableProductsInfoV2;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the ProductClassDisableProductsInfoV3 experiment.</summary>
        private static bool CheckProductClassDisableProductsInfoV3(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.ProductClassDisableProductsInfoV3;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the WorksExportSmallWindowStyle experiment.</summary>
        private static bool CheckWorksExportSmallWindowStyle(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.WorksExportSmallWindowStyle;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the MainShopAndUnlockCampNotEnable experiment.</summary>
        private static bool CheckIsMainShopAndUnlockCampNotEnable(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.MainShopAndUnlockCampNotEnable;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableSkipClassOutsideLearningPageRefactored experiment.</summary>
        private static bool CheckIsEnableSkipClassOutsideLearningPageRefactored(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableSkipClassOutsideLearningPageRefactored;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the DesktopTabletMode experiment.</summary>
        private static bool CheckIsDesktopTabletMode(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.DesktopTabletMode;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the NewLevelUpPage experiment.</summary>
        private static bool CheckIsNewLevelUpPage(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.NewLevelUpPage;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableNewSkipClassPopup experiment.</summary>
        private static bool CheckIsEnableNewSkipClassPopup(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableNewSkipClassPopup;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableNewSkipClassPopupNoRefund experiment.</summary>
        private static bool CheckIsEnableNewSkipClassPopupNoRefund(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableNewSkipClassPopupNoRefund;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableTaskPointsOpt experiment.</summary>
        private static bool CheckEnableTaskPointsOpt(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableTaskPointsOpt;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableLotteryMedalConvert experiment.</summary>
        private static bool CheckEnableLotteryMedalConvert(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableLotteryMedalConvert;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableNewPersonalCenter experiment.</summary>
        private static bool CheckEnableIsNewPersonalCenter(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableNewPersonalCenter;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableNewPersonalCenterClassesPage experiment.</summary>
        private static bool CheckEnableIsNewPersonalCenterClassesPage(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableNewPersonalCenterClassesPage;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableExamPaperCardIdV2Api experiment.</summary>
        private static bool CheckIsEnableExamPaperCardIdV2Api(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableExamPaperCardIdV2Api;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableExamPaperActiveId experiment.</summary>
        private static bool CheckIsEnableExamPaperActiveId(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableExamPaperActiveId;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableMusic experiment.</summary>
        private static bool CheckIssEnableMusic(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableMusic;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the WorksMyWorksShopping experiment.</summary>
        private static bool CheckWorksMyWorksShopping(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.WorksMyWorksShopping;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the ProgrammingAnalyzeStepShowUsefulClickEvent experiment.</summary>
        private static bool CheckProgrammingAnalyzeStepShowUsefulClickEvent(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.ProgrammingAnalyzeStepShowUsefulClickEvent;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableBatchOperationSettings experiment.</summary>
        private static bool CheckIsEnableBatchOperationSettings(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableBatchOperationSettings;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableSkipClassTrailDefaultSelectIndex experiment.</summary>
        private static bool CheckIsEnableSkipClassTrailDefaultSelectIndex(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableSkipClassTrailDefaultSelectIndex;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableAccelerateMathTrailClass experiment.</summary>
        private static bool CheckIsEnableAccelerateMathTrailClass(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableAccelerateMathTrailClass;
        }

        /// <summary>Whether the batch entry <paramref name="eb"/> is the EnableApplyNewChineseDailyTask experiment.</summary>
        private static bool CheckIsEnableApplyNewChineseDailyTask(EABTestBatchType eb)
        {
            return eb == EABTestBatchType.EnableApplyNewChineseDailyTask;
        }
    }
}
