/*
 * Drives the "my works" popup on top of PopupMyWorksBase. OnCreate picks a background texture by
 * device memory, wires the close and back buttons, and finds the work tab list, the divider and
 * the arrow masks. UpdateWorkList turns up to five work groups into tabs labelled 作品1 to 作品5 and
 * opens the first one. It shows the tabs only when there are at least two, and SetAnalyzeList
 * copies that visibility into the "isMultiWork" controller. OnRemove returns the tabs to the pool
 * and resets position and modality.
 */
using FairyGUI;
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupMyWorks.Main")]

    /// <summary>
    /// 我的作品（含未开启课程）
    /// </summary>
    public class PopupMyWorks : PopupMyWorksBase
    {
        private GList work_list;//作品列表
        private GImage line_show;//分割线
        private GImage btn_last_zhezhao;//切换按钮遮罩
        private GImage btn_next_zhezhao;//切换按钮遮罩

        private PopupWindow Window { get => ViewComponent as PopupWindow; }

        protected override GComponent Root { get => Window.contentPane; }

        public override void OnCreate()
        {
            base.OnCreate();
            Window.onShowAnimation = pop =>
            {
            };
            var bgLoader = Window.contentPane.GetChild("bgLoader").asLoader;
            if (DeviceInfo.LowMemoryDevice)
                bgLoader.url = "texture/background/11_low.png";
            else
                bgLoader.url = "texture/background/11.png";
            var btn_close = Root.GetChild("close").asLoader;
            btn_close.onClick.Add(OnWinCloseClick);
            // The back button on the no_lesson panel uses OnCloseClick, not the guarded
            // OnWinCloseClick.
            var imgicon = no_lesson.GetChild("icon").asLoader;
            imgicon.icon = AppModule.GetClassCenterBackgroundUrl();
            var btn_back = no_lesson.GetChild("btn_back").asButton;
            btn_back.onClick.Add(OnCloseClick);
            btn_last_zhezhao = myWorkContent.GetChild("btn_last_zhezhao").asImage;
            btn_next_zhezhao = myWorkContent.GetChild("btn_next_zhezhao").asImage;
            line_show = Root.GetChild("show_line").asImage;
            work_list = Root.GetChild("work_list").asList;
            work_list.onClickItem.Add(ClickWorkItem);//点击每个作品
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // Items go back to the pool and the list is hidden before SetAnalyzeList, so the
            // controller is reset to 0 for the next show.
            work_list.RemoveChildrenToPool();
            work_list.visible = false;
            SetAnalyzeList();
            Window.position = Vector2.zero;
            Window.modal = false;
        }

        protected override void HandleEnterLiveRoomView()
        {
            Window.Hide();
        }



        protected override void RefreshAnalyzeState()
        {
            base.RefreshAnalyzeState();
            // The masks follow the arrow buttons after the base class has updated them.
            btn_last_zhezhao.visible = btn_last.visible;
            btn_next_zhezhao.visible = btn_next.visible;
        }

        /// <summary>
        /// 更新右侧作品列表
        /// </summary>
        /// <param name="dataDic">所有作品数据字典</param>
        protected override void UpdateWorkList(Dictionary<int, List<MyWorkShowData>> dataDic)
        {
            work_list.visible = dataDic.Count > 1;
            SetAnalyzeList();
            work_list.RemoveChildrenToPool();
            var index = 0;
            GObject firstItem = null;
            foreach (var kv in dataDic)
            {
                var item = work_list.AddItemFromPool();
                item.text = "作品" + (index + 1);
                item.data = kv.Value;
                if (index == 0)
                {
                    firstItem = item;
                }

                index++;

                // Only the first five entries in dictionary enumeration order become tabs.
                if (index >= 5)
                {
                    break;
                }
            }

            if (firstItem != null)
            {
                // Fires the first tab's click so the first work is shown without user input.
                firstItem.onClick.Call();
            }
            // Visibility is recomputed from the tabs actually added: one group hides the tabs and
            // divider, while three show them.
            work_list.visible = index > 1;
            line_show.visible = work_list.visible;
            SetAnalyzeList();
        }

        /// <summary>
        /// 点击某作品
        /// </summary>
        /// <param name="context"></param>
        private void ClickWorkItem(EventContext context)
        {
            var item = context.data as FairyGUI.GObject;
            var data = item.data as List<MyWorkShowData>;
            // Recovers the 1-based number from the label written in UpdateWorkList; for example,
            // "作品3" gives 3.
            var index = int.Parse(item.text.Replace("作品", ""));
            ClickWorkItem(index, data);
        }


        private void SetAnalyzeList()
        {
            myWorkContent.GetController("isMultiWork").selectedIndex = work_list.visible ? 1 : 0;
        }

        private void OnWinCloseClick()
        {
            // Closing is ignored while isFreshingContent is set.
            if (!isFreshingContent)
            {
                Window.Hide();
            }
        }
    }
}
