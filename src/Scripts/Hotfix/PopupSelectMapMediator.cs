/*
 * Shows a full-screen list of challenge maps, one entry per MapConfigData entry, with each map's
 * art, its open state and how many of its levels were passed. OnCreate caches the view parts and
 * wires the close button; OnRegister fetches the current challenge data and then sizes the list,
 * which drives RenderMapItem once per map. Clicking an open map closes the popup, and a closed map
 * shows a coming-soon hint.
 */
using VeryFS.Framework.Runtime;
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities;
using Scripts.Application.Models;
using Newtonsoft.Json;

namespace Scripts.Hotfix
{
    [View("PopupSelectMap.ChuangGuanSai", 0)]
    public class PopupSelectMapMediator : VeryMediator
    {
        public override string MediatorName => "PopupSelectMapMediator";

        private GComponent _mainView;
        private GList _mapList;
        private AppProxy _appProxy;
        private CGSData _cgsData;

        public override void OnCreate()
        {
            ViewComponent.MakeFullScreen();
            _appProxy = Facade.RetrieveProxy("AppProxy") as AppProxy;
            _mainView = ViewComponent.GetChildAt(0).asCom;
            var btnClose = _mainView.GetChild("btnClose").asButton;
            btnClose.onClick.Set(() =>
            {
                Hide();
            });

            _mapList = _mainView.GetChild("mapList").asList;
        }

        public override void OnRegister(object[] args)
        {
            base.OnRegister(args);
            var scratchProxy = Facade.RetrieveProxy("Scratch2DProxy") as Scratch2DProxy;
            _cgsData = scratchProxy.GetCGSData();

            // The renderer is assigned before numItems because setting numItems is what makes the
            // list call the renderer for each index.
            _mapList.itemRenderer = RenderMapItem;
            _mapList.numItems = MapConfigData.MapConfigList.Count;
        }

        void RenderMapItem(int index, GObject item)
        {
            // The same index selects both the map config and its course level, so both lists are
            // taken to share one order.
            var mapCfg = MapConfigData.MapConfigList[index];
            var urlPrefix = @"ui://" + @"ChuangGuanSai/";
            item.asCom.GetChild("avatar").asLoader.url = urlPrefix + mapCfg.Avatar;
            item.asCom.GetChild("mask").asLoader.url = urlPrefix + mapCfg.Avatar;
            var open = mapCfg.Open ? "true" : "false";
            item.asCom.GetController("open").SetSelectedPage(open);
            // 获取当前章节地图的关卡进度
            CourseLevel courseLevel = null;
            if (_cgsData.GetLearningTemplate() != null)
            {
                courseLevel = _cgsData.GetLearningTemplate().GetCourseLevelByIndex(index);
            }
            // item.data holds the matching course level, or null when there is no learning
            // template.
            item.data = courseLevel;
            item.onClick.Set(() =>
            {
                if (mapCfg.Open)
                {
                    Hide();
                }
                else
                {
                    Facade.ShowHint(I18NEx.Str("ComingSoon"));
                }
            });

            // With no course level the progress label is left as it was, for example "2/5" for two
            // passed out of five level items.
            if (courseLevel != null)
            {
                var challengeCount = LevelItemConfigData.LevelItemConfigList.Count;
                var count = _cgsData.GetChallengeSuccessCount(courseLevel.id);
                item.asCom.GetChild("labNum").asTextField.text = string.Format("{0}/{1}", count, challengeCount);
            }
        }

        public override void OnRemove()
        {
            base.OnRemove();
        }

        private void Hide()
        {
            (ViewComponent as PopupWindow).Hide();
        }
    }
}
