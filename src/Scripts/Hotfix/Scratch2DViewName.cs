/*
 * Holds the string names of views and, through RegisterMediators, registers a factory with
 * VeryMediator for each listed mediator type under the name carried by that type's ViewAttribute.
 * RegisterMediatorFactory reads the attribute once, at registration. The factory it stores builds
 * the mediator, attaches the UI component and calls OnCreate each time VeryMediator invokes it
 * with a UIObject. The constants declared here are not passed to any registration call in this
 * class, so a mediator is keyed only by its attribute. A listed type without a ViewAttribute gets
 * no factory at all.
 */
namespace Scripts.Hotfix
{
    using System;
    using PureMVC.Interfaces;
    using VeryFS.Framework.Runtime;
    using VeryFS.Framework.Runtime.MVC;
    using VeryFS.Utilities;

    /// <summary>
    /// Like the events class, this class holds only consts and static methods, so it keeps no state
    /// of its own; the registered factories live in VeryMediator. Its const values are copied into
    /// callers at compile time, so a changed value reaches other assemblies only after they are
    /// rebuilt.
    /// </summary>
    public static class Scratch2DViewName
    {
        /// <summary>
        /// The text after the dot differs between groups (Scratch, ChuangGuanSai, Hardware, Morton
        /// and others). Nothing in this class splits or checks that form, so any meaning of the two
        /// parts rests with the code that receives these names.
        /// </summary>
        public const string OldScratchCourse = "OldScratchCourse.Scratch";
        public const string PopupVideoPlayer = "PopupVideoPlayer.Scratch";
        public const string TaskList = "PopupTask.Scratch";
        public const string PopupChapterComplete = "PopupChapterComplete.Scratch";
        public const string PopupSelectReviewType = "PopupSelectReviewType.Scratch";
        public const string PopupExam = "PopupExam.Scratch";
        public const string Homework = "Homework.Scratch";
        public const string PopupScratchSceneManager = "PopupSceneMenu.Scratch";

        public const string CGSEntrance = "CGSEntrance.ChuangGuanSai";
        public const string PopupRankingListView = "PopupRankingList.ChuangGuanSai";
        public const string PopupChallengeResultView = "PopupChallengeResult.ChuangGuanSai";
        public const string PopupSelectMapView = "PopupSelectMap.ChuangGuanSai";
        public const string CGSMainView = "CGSMainView.ChuangGuanSai";
        public const string PopupTaskResultView = "PopupTaskResultView.ChuangGuanSai";
        public const string PopupTaskDescription = "PopupTaskDescription.ChuangGuanSai";
        public const string PopupFailToastView = "PopupFailToastView.ChuangGuanSai";
        public const string PopupScratchWaiting = "PopupScratchWaiting.Scratch";
        
        // 扮演者
        public  const string RabbitRobotView = "";
        
        // 扩展工具
        public const string PopupHardwareExtensionsView = "PopupHardwardExtensions.Hardware";
        
        // 魔童自由创作
        public const string PopupSelectFreeCreationView = "PopupSelectFreeCreation.Hardware";
        
        //章节挑战通关弹窗
        public const string PopupChallengeCompleteView = "PopupChallengeComplete.Hardware";
        
        // 硬件动作设置
        public const string PopupHardwareAction = "PopupHardwareAction.Hardware";
        public const string PopupNewHardwareAction = "PopupNewHardwareAction.Hardware";
        
        // 硬件编译提示
        public const string PopupHardwareCompileTip = "PopupHardwareCompileTip.Hardware";
        
        // 目录树右击 弹窗
        public const string PopupDirTreeMenusView = "PopupDirTreeMenus.Hardware";
            // 目录树 弹窗
        public const string PopupDirectoryTreeView = "PopupDirectoryTree.Hardware";

        public const string PopupHubNotMatch = "PopupHubNotMatch.Hardware";
        public const string PopupHubPrompt = "PopupHubPrompt.Hardware";
        public const string PopupConnectGuide = "PopupConnectGuide.Hardware";
        public const string PopupBatteryGuide = "PopupBatteryGuide.Hardware";
        public const string PopupHardwareMsgBox = "PopupHardwareMsgBox.Hardware";
        public const string PopupHardwareMsgBoxWidth = "PopupHardwareMsgBoxWidth.Hardware";
        public const string PopupHardwareMsgBoxCommon = "PopupHardwareMsgBoxCommon.Hardware";
        public const string PopupClickRunNotice = "PopupClickRunNotice.Hardware";
        /// <summary>
        /// The value "PopupHardwareActionWifi.Hardware" is what gets matched, not the constant
        /// name, so searching for PopupHardwareWifiConnect alone misses any use of that literal.
        /// </summary>
        public const string PopupHardwareWifiConnect = "PopupHardwareActionWifi.Hardware";
        //虚拟硬件
        public const string PopupVirtualHardware = "PopupVirtualHardware.VirtualHardware";

        //新版
        public const string PopupScratch2DMorton = "PopupScratch2DMorton.Morton";
        public const string PopupBuyRole = "PopupBuyRole.Morton";
        public const string PopupUnlockCharacter = "PopupUnlockCharacter.Morton";
        public const string PopupShopGuide = "PopupShopGuide.Morton";

        // 魔童IDE 扩展
        public const string PopupIDEExtend3 = "PopupExtend.Morton";
        public const string PopupIDERoleImage3 = "PopupRoleImage.Morton";
        public const string PopupIDEOptionEditor = "PopupOptionEditor.Morton";
        public const string PopupIDEOptionWhiteEditor = "PopupOptionWhiteEditor.Morton";
        
        public const string PopupSetSliderRangeView = "PopupSetSliderRange.Morton";

        
        /// <summary>
        /// Calls RegisterMediatorFactory for each mediator type in turn with mutex left false, then
        /// calls MediatorExtensions.RegisterMediatorFactories. The calls are independent of each
        /// other, so their order matters only if two types carry the same ViewAttribute name. In
        /// that case the outcome depends on how VeryMediator.RegisterFactory treats a repeated
        /// name.
        /// </summary>
        public static void RegisterMediators()
        {
            // global:: resolves the type from the global namespace rather than from
            // Scripts.Hotfix; the same applies to CGSEntranceMediator further down.
            RegisterMediatorFactory<global::AllTaskListMediator>();
            /**课程**/
            RegisterMediatorFactory<OldScratchCourseMediator>();
            RegisterMediatorFactory<PopupVideoPlayerMediator>();
            RegisterMediatorFactory<PopupChapterCompleteMediator>();
            RegisterMediatorFactory<PopupSelectReviewTypeMediator>();
            RegisterMediatorFactory<PopupScratchSceneMenuMediator>();
            RegisterMediatorFactory<PopupExamMediator>();
            RegisterMediatorFactory<ScratchHomeworkMediator>();
            /**章节挑战**/
            RegisterMediatorFactory<global::CGSEntranceMediator>();
            RegisterMediatorFactory<PopupSelectMapMediator>();
            RegisterMediatorFactory<PopupRankingListMediator>();
            RegisterMediatorFactory<PopupChallengeResultMediator>();
            RegisterMediatorFactory<CGSMainViewMediator>();
            RegisterMediatorFactory<PopupTaskResultMediator>();  
            RegisterMediatorFactory<PopupTaskDescriptionMediator>();
            RegisterMediatorFactory<PopupFailToastViewlMediator>();
            RegisterMediatorFactory<PopupTaskTargetMediator>(); // 目标
            
            RegisterMediatorFactory<PopupHardwareExtensionsMediator>();
            
            // 虚拟硬件
            RegisterMediatorFactory<PopupVirtualHardwareUI>();
            
            // 硬件id不匹配提示框
            RegisterMediatorFactory<PopupConnectGuideMediator>();
            RegisterMediatorFactory<PopupHubNotMatchMediator>();
            RegisterMediatorFactory<PopupHubPromptMediator>();
            RegisterMediatorFactory<PopupBatteryGuideMediator>();
            
            // 广创内播放硬件动作的弹窗
            RegisterMediatorFactory<PopupHardwareMsgBoxMediator>();
            RegisterMediatorFactory<PopupHardwareMsgBoxWidthMediator>();
            RegisterMediatorFactory<PopupHardwareMsgBoxCommonMediator>();// 示例尺寸最大使用
            
            // 修改ViewName.cs中的Mediator
            RegisterMediatorFactory<PopupUnitFinishMediator>();//弹出广创单元课完成界面

            RegisterMediatorFactory<PersonalMediator>();
            RegisterMediatorFactory<HomepageFrameworkMediator>();
            RegisterMediatorFactory<HomepageMediator>();
            RegisterMediatorFactory<LessonMediator>();
            RegisterMediatorFactory<LessonCommonMediator>(); // 学习单元页面
            RegisterMediatorFactory<CollectionPageMediator>();//扮演者图鉴
            RegisterMediatorFactory<PopupCollectionActorTipMediator>();//扮演者解锁后的tip
            RegisterMediatorFactory<PopupCollectionUnlockMediator>();//扮演者解锁动画
            RegisterMediatorFactory<PopupCollectionDescriptionMediator>();//扮演者解锁条件描述

            // 拓展工具 编辑器 使用
            RegisterMediatorFactory<LessonExtendProjectMediator>();
            RegisterMediatorFactory<LessonActivityProjectMediator>();
            
            RegisterMediatorFactory<PopupHardwareErrMediator>();
            
            //用于活动课选择章节页显示 模式状态：firstEnter 第一次打开 normal 常规
            RegisterMediatorFactory<PopupLessonChapterMediator>();
            
            // 随堂练习显示 下载logo 加载持续时间较久使用
            RegisterMediatorFactory<PopupDownloadMortonUnitMediator>();
            
            // 直播中弹窗 魔童单元 和 作品图鉴
            RegisterMediatorFactory<PopupOpenedLiveMediator>();
            
            // 引导文泡
            RegisterMediatorFactory<PopupTooltipMediator>();
            RegisterMediatorFactory<TutorialMediator>();
            
            // 文本布局
            RegisterMediatorFactory<PopupTextMediator>();
            
            // 资源布局
            RegisterMediatorFactory<PopupCourseChangeMediator>();
            
            // 图片布局
            RegisterMediatorFactory<PopupImageMediator>();
            
            //考核试卷页面   
            RegisterMediatorFactory<ExamPaperMediator>();
            //暂存弹框
            RegisterMediatorFactory<PopupContinueExam>();

            // 考试试卷列表界面
            RegisterMediatorFactory<ExamPaperListMediator>();
            
            // PlayerCustom
            RegisterMediatorFactory<PlayerCustomMediator>();
            
            // TakePhoto
            RegisterMediatorFactory<TakePhotoMediator>();
            RegisterMediatorFactory<PopupPhoto>();
            
            RegisterMediatorFactory<PopupPhotoAvatar>();
            
            RegisterMediatorFactory<PopupShopBuyMediator>();

            // popup界面中提示框
            RegisterMediatorFactory<PopupMsgboxPortraitMediator>();

            // 通用弹框
            RegisterMediatorFactory<PopupLoadingCommon>();
            //试卷完成页面
            RegisterMediatorFactory<PopupExamPaperFinish>();
            // 试卷评估完成
            RegisterMediatorFactory<PopupExamPaperAssessFinish>();
            
            // 习题反馈弹框
            RegisterMediatorFactory<PopupExamPaperResultMediator>();
            // 试卷回顾列表
            RegisterMediatorFactory<PopupExamPaperHistoryRecordMediator>();
            // 试卷视频播放
            RegisterMediatorFactory<PopupExamPaperVideoMediator>();

            // 电脑授权二氧化碳小游戏
            RegisterMediatorFactory<PopupMiniGameMediator>();
            
            // 个人主页支持视频播放
            RegisterMediatorFactory<UniUserProfileMediator>();
            
            // 设置头像框弹窗（允许视频）
            RegisterMediatorFactory<UniPopupSetHeadBoxMediator>();
           
            // 创作中支持播放视频、编辑状态、popup
            RegisterMediatorFactory<UniFreeCreationMediator>();
            // 登录页支持视频
            RegisterMediatorFactory<UniLoginMediator>();
            // 最新作品
            RegisterMediatorFactory<MyWorksMediator>();
            // 魔童 免调试模式错题回顾
            RegisterMediatorFactory<UniMortonMistake>();
            // 直播课
            RegisterMediatorFactory<UniLiveClassList>();
            // 显示二维码
            RegisterMediatorFactory<UniPopupQRCodeMediator>();
            
            // 我的作品 选择课程阶段
            RegisterMediatorFactory<UniPopupMyWorksSelectLevel>();
            // 我的作品(PlayerC)
            RegisterMediatorFactory<PopupMyWorksMediator>();
            
            // 手机授权 魔童设置音量大小
            RegisterMediatorFactory<PopupSetSliderRangeMediator>();
            
            // 可以显示H5
            RegisterMediatorFactory<PopupFullH5Mediator>();
        
            // 魔童单元
            RegisterMediatorFactory<UniMortonEntryMediator>();
            // 扫码
            RegisterMediatorFactory<ScanQRCodeMediator>();
            // 手机授权连接硬件
            RegisterMediatorFactory<MobileConnectHardwareMediator>();
            // 自由创作
            RegisterMediatorFactory<PopupFreeCreationMediator>();
            RegisterMediatorFactory<PopupQuestFinishedMediator>();

            // This call is made only after every factory listed above has been registered.
            MediatorExtensions.RegisterMediatorFactories();
        }

        /// <summary>
        /// Registers T under the name from T's own ViewAttribute. The VeryMediator and new()
        /// constraints let the factory create T and set its view and call OnCreate without a cast.
        /// The mutex flag is passed straight to VeryMediator.RegisterFactory and is not read here.
        /// </summary>
        public static void RegisterMediatorFactory<T>(bool mutex = false) where T : VeryMediator, new()
        {
            Type type = typeof(T);
            // With inherit set to false, only an attribute written on T itself counts, so a
            // mediator that gets ViewAttribute only from a base class is treated as having none.
            object[] attributes = type.GetCustomAttributes(typeof(ViewAttribute), false);
            // When several ViewAttributes are present, only the first one returned is used; when
            // there are none, viewAttribute stays null.
            ViewAttribute viewAttribute = attributes.Length != 0 ? attributes[0] as ViewAttribute : null;
            // Without an attribute nothing is registered and nothing is reported, so a listed type
            // missing its attribute is skipped silently and its view gets no mediator from here.
            if (viewAttribute != null)
            {
                // The lambda captures type and runs later, once for each UIObject it is given, not
                // at registration time.
                VeryMediator.RegisterFactory(viewAttribute.Name, new Func<UIObject, VeryMediator>(uiObject =>
                {
                    // Activator.CreateInstance calls T's public parameterless constructor, which
                    // the new() constraint guarantees exists, and each call yields a separate
                    // mediator.
                    T mediator = (T)Activator.CreateInstance(type);
                    // Component is read from uiObject here, so uiObject must be non-null.
                    // ViewComponent is set before OnCreate so that OnCreate already sees its view.
                    mediator.ViewComponent = uiObject.Component;
                    // Swapping this line with the one above would run OnCreate while ViewComponent
                    // is still unset.
                    mediator.OnCreate();
                    return mediator;
                }), mutex);
            }
        }
    }
}
