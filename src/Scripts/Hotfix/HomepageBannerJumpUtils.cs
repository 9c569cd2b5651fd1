/*
 * Opens in-app pages from home-page banners whose jumpType is AppPage. JumpPage parses the
 * banner's content as JSON, reads pageName and the optional pageArguments object, and passes the
 * arguments to one of four page handlers. Each handler goes through VeryFacade to navigate to a
 * view, send a home-page notification or show a hint. An unknown page name, or any exception
 * thrown while parsing or dispatching, ends in a hint instead of a jump.
 */
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using Cysharp.Threading.Tasks;

namespace Scripts.Hotfix
{
    public static class HomepageBannerJumpUtils
    {
        /// <summary>
        /// A shared fallback passed when the content has no pageArguments; the handlers here only
        /// call Read methods on it.
        /// </summary>
        private static JsonData empty = new JsonData();

        /**----------------支持的三方页面-------------------*/
        //教程列表
        private const string LESSON_PAGE = "lessonPage";
        //创意作品列表
        private const string CREATION_PAGE = "creationPage";
        //收藏列表
        private const string COLLECTION_PAGE = "collectionPage";
        //直播课列表页
        private const string LIVE_PAGE = "livePage";

        public static void JumpPage(HomepageBanner banner) 
        {
            // Banners of any other jump type are ignored here without a hint.
            if (banner == null || banner.jumpType != (int)HomepageBanner.JumpType.AppPage)
            {
                return;
            }

            try
            {
                JsonData content = JsonMapper.ToObject(banner.content);
                // A missing pageName reads as "", which matches no case and ends in the
                // unsupported-page hint.
                string pageName = content.ReadString("pageName", "");
                JsonData pageArguments = content.ContainsKey("pageArguments") ? content["pageArguments"] : empty;
                switch (pageName)
                {
                    case LESSON_PAGE:
                        JumpToLessonPage(pageArguments);
                        break;
                    case CREATION_PAGE:
                        JumpToCreationPage(pageArguments);
                        break;
                    case COLLECTION_PAGE:
                        JumpToCollectionPage(pageArguments);
                        break;
                    case LIVE_PAGE:
                        JumpToLivePage(pageArguments);
                        break;
                    default:
                        // 不支持的pageName 统一提示
                        VeryFacade.Instance.ShowHint("暂时不支持的内部页面");
                        break;
                }
            }
            catch (System.Exception e)
            {
                // This catch covers malformed JSON and errors thrown synchronously by the
                // handlers. Because JumpToLessonPage is async void, an exception it throws after
                // its first await is not caught here.
                HotLog.Error($"[HomepageMediator]JumPage error={e}");
                VeryFacade.Instance.ShowHint("链接打开失败，请稍后再试");
            }
        }

        /// <summary>
        /// Opens the lesson tab by sending EVENT_HOMEPAGE_GOTO with 1, and can preselect an
        /// activity or extend category by setting lessonProxy.model.jumpContext.
        /// </summary>
        private static async void JumpToLessonPage(JsonData arguments) 
        {
            string argument = arguments.ReadString("argument", "");
            var facade = VeryFacade.Instance;
            var lessonProxy = facade.RetrieveProxy("LessonProxy") as LessonProxy;
            // With no argument, the lesson tab opens with no preselection.
            if (string.IsNullOrEmpty(argument))
            {
                facade.SendNotification("EVENT_HOMEPAGE_GOTO", 1);
                return;
            }
            //活动教程 / 拓展课 指定课程主题id
            if (argument.Equals("activity") || argument.Equals("extend"))
            {
                // Clears any earlier context first, so that a category id that is not found leaves
                // nothing preselected.
                lessonProxy.model.jumpContext = null;
                // A missing id reads as 0.
                int categoryId = arguments.ReadInt("id", 0);
                if (argument.Equals("extend"))
                {
                    // Fetches the extend categories. The loop has no break, so if several
                    // categories share the id the last one wins. The tab opens whether or not a
                    // category matched, and also when the request returns null.
                    var extendedModel = await lessonProxy.RequestExtendLessonCategories();
                    if (extendedModel != null)
                    {
                        foreach (var category in extendedModel.mAllCategories)
                        {
                            if (category.id == categoryId)
                            {
                                lessonProxy.model.jumpContext = new JumpToLessonContext()
                                {
                                    subjectId = category.subjectId,
                                    category = SubjectCCData.Category.Extend,
                                    value = category.id,
                                };
                            }
                        }
                    }
                    facade.SendNotification("EVENT_HOMEPAGE_GOTO", 1);
                    return;
                }
                if (argument.Equals("activity"))
                {
                    // Follows the same flow as extend, but uses the activity categories and
                    // Category.Activity.
                    var activityModel = await lessonProxy.RequestActivityLessonCategories();
                    if (activityModel != null)
                    {
                        foreach (var category in activityModel.mAllCategories)
                        {
                            if (category.id == categoryId)
                            {
                                lessonProxy.model.jumpContext = new JumpToLessonContext()
                                {
                                    subjectId = category.subjectId,
                                    category = SubjectCCData.Category.Activity,
                                    value = category.id,
                                };
                            }
                        }
                    }
                    facade.SendNotification("EVENT_HOMEPAGE_GOTO", 1);
                    return;
                }
            }
            // 未知类型
            facade.ShowHint("未支持的课程类型-" + argument);
        }

        private static void JumpToLivePage(JsonData arguments)
        {
            HomepageProxy homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            // When navigation to LiveClassList is not allowed, the method returns without a hint.
            if (!homepageProxy.model.AllowNavigate("LiveClassList"))
            {
                return;
            }
            VeryFacade.Instance.NavigateView("LiveClassList.Universal");
        }

        private static void JumpToCreationPage(JsonData arguments)
        {
            HomepageProxy homepageProxy = VeryFacade.Instance.RetrieveProxy("HomepageProxy") as HomepageProxy;
            HomepageCreationModel[] creationModels = homepageProxy.model.GetList<HomepageCreationModel>();
            string argument = arguments.ReadString("argument", "");
            // The argument "scratchHardware", "python" or "pythonHardware" picks that type; any
            // other value, including a missing one, picks Scratch.
            HomepageCreationModel.Type cttype = HomepageCreationModel.Type.Scratch;
            switch (argument)
            {
                case "scratchHardware":
                    cttype = HomepageCreationModel.Type.ScratchHardware;
                    break;
                case "python":
                    cttype = HomepageCreationModel.Type.Python;
                    break;
                case "pythonHardware":
                    cttype = HomepageCreationModel.Type.PythonHardware;
                    break;
                default:
                    cttype = HomepageCreationModel.Type.Scratch;
                    break;
            }
            HomepageCreationModel targetModel = null;
            // Takes the first model of the chosen type. For example, the argument "python"
            // navigates with the first Python entry, and if the list has no Python entry the
            // "敬请期待！" hint is shown.
            for (int i = 0; i < creationModels.Length; i++)
            {
                if(creationModels[i].type == cttype)
                {
                    targetModel = creationModels[i];
                    break;
                }
            }
            if(targetModel != null)
            {
                //跳转创作模块
                VeryFacade.Instance.NavigateView("FreeCreation.Universal", targetModel);
            }
            else
            {
                VeryFacade.Instance.ShowHint("敬请期待！");
            }
        }

        private static void JumpToCollectionPage(JsonData arguments)
        {
            //跳转到收藏页面
            VeryFacade.Instance.NavigateView("CollectionPage.Collection");
        }
    }
}
