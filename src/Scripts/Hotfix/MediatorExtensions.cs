/*
 * Registers seventeen mediator types with HotViewName through RegisterMediatorFactory, passing
 * false each time. The list includes the image, video and mistake quest mediators and the stage
 * mediator defined in this document, each carrying a View attribute that names the view it serves.
 * The remaining types appear here only by name.
 */
namespace Scripts.Hotfix
{
    public static class MediatorExtensions
    {
        /// <summary>
        /// A quest mediator left out of this list gets no factory from this method, so a new one
        /// needs its own line here.
        /// </summary>
        public static void RegisterMediatorFactories()
        {
            HotViewName.RegisterMediatorFactory<PopupViewImageQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupVideoViewQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<UniMistakeQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupScratch2DDramenixQuest>(false);
            HotViewName.RegisterMediatorFactory<PopupPythonIDEQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupPythonIDESoftQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupDramenixExamQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupCppHardIDEQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupCppCodeIDEMediatorQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupCppNewHardwareCodeIDEQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupDramenixQuestionQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupProgramReadingQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupRecordQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupCppNewCodeIDEQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupFindErrorQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<PopupQuickQAQuestMediator>(false);
            HotViewName.RegisterMediatorFactory<MortonStageQuest>(false);
        }
    }
}
