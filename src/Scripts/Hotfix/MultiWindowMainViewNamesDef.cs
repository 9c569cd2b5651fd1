/*
 * Holds fixed name tables for the multi-window main view: package name endings, each written with
 * a leading dot, and full view names in two dot-separated parts. Initialize is the entry point and
 * only calls RegisterMediators, which contains no statements.
 */
namespace Scripts.Hotfix
{
    /// <summary>
    /// 用于支持多窗口主窗口的逻辑
    /// </summary>
    public static class MultiWindowMainViewNamesDef
    {
        public static readonly string[] FullScreenPkgExtensions =
        {
            ".MultiWindowMain",
        };

        /// <summary>
        /// readonly fixes only the array reference. Code can still replace single entries at
        /// runtime.
        /// </summary>
        public static readonly string[] FullScreenViewNames =
        {
            "LiveRoomSmallClass.Main",
		 "LiveRoomSmallClassPad.Main", 
		 "PopupLiveChat.Main", 
		 "PopupLiveRoomDevice.Main", 
		 "LiveReplaySmallClassPC.Main", 
		 "PopupOpenGift.Main", 
		 "LiveReplaySmallClassPad.Main", 
		 "LiveRoomQuestion.Main", 
		 "PopupQuestionComplete.Main",
		 "LiveRoomBigClassPC.Main",
		 "LiveRoomBigClassPad.Main",
		 "LiveRoomAdaptSmallClass.Main",
		"PopupIMView.PCIM", 
		"PopupViewImageView.Common", 
		"PopupSendImageView.PCIM",
		 "PopupDownloadMortonUnitView.Universal", 
		 "PopupLessonChapterView.Universal",
		 "PopupGoldReward.QuestionGold",
		};

        private static void RegisterMediators()
        {
        }

        public static void Initialize()
        {
            RegisterMediators();
        }
    }
}
