/*
 * Drives the in-question toolbar: an exit button that asks for confirmation before shutting the
 * course down, and an expandable AI-learning menu. The menu's tip, analysis and experiment entries
 * depend on the current question's auxiliary tips. The constructor wires click handlers to child
 * objects looked up by name. OnShow fetches the course proxy and decides whether the menu is
 * visible, and the click handlers switch pages on the aiShow controller. Every read of tips goes
 * through the course proxy, so OnShow has to run before any handler fires.
 */
namespace Scripts.Hotfix
{
    using FairyGUI;
    using Scripts.Hotfix.Proxies;
    using VeryFS.Framework.Runtime;
    using VeryFS.Utilities;
    using VeryFS.Framework.Runtime.MVC;
    using System.Collections.Generic;

    /// <summary>
    /// 题目公共按钮组件
    /// </summary>
    public class QuestionCommonButtons
    {
        /// <summary>
        /// Assigned only in OnShow, not in the constructor; the tips property and OnExitClick both
        /// dereference it.
        /// </summary>
        private CourseProxy mCourseProxy;
        
        private GComponent viewComponent;
        
        private GComponent btnAILearn;

        private Controller aiShow;

        /// <summary>
        /// Recomputed on every access from the proxy's current question, so it follows question
        /// changes without caching. It is null when there is no current question or when its
        /// template is not a QuestionTemplate.
        /// </summary>
        private Dravilix.Morton3D.Player.Config.AuxiliaryTips tips=> mCourseProxy.CurQuestion != null ? (mCourseProxy.CurQuestion.template as Dravilix.Morton3D.Player.QuestionTemplate)?.commonConfig.auxiliaryTips : null;

        public QuestionCommonButtons(GComponent com)
        {
            viewComponent = com;

            GButton btnOutCourse = viewComponent.GetChild("btnExit").asButton;
            btnOutCourse.onClick.Add(OnExitClick);

            btnAILearn = viewComponent.GetChild("btnAILearn").asCom;
            aiShow = btnAILearn.GetController("aiShow");

            GButton btnAction = btnAILearn.GetChild("btnAI").asButton;
            btnAction.onClick.Add(OnBtnAIClick);

            GButton btnTip = btnAILearn.GetChild("btnTip").asButton;
            btnTip.onClick.Add(OnShowTip);

            GButton btnParse = btnAILearn.GetChild("btnParse").asButton;
            btnParse.onClick.Add(OnShowParse);

            GButton btnExp = btnAILearn.GetChild("btnExp").asButton;
            btnExp.onClick.Add(OnShowExp);

        }

        public void OnShow()
        {
            //初始化 功能概览按钮UI
            this.mCourseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
            // The menu is shown if at least one of the three lists is non-empty; for example, no
            // tips, two parses and no experiments still makes it visible.
            bool bValid = false;
            if (tips != null)
            {
                if (tips != null)
                {
                    if (tips.tips!=null && tips.tips.Length>0)
                    {
                        bValid = true;
                    }
                    if (tips.parses != null && tips.parses.Length > 0)
                    {
                        bValid = true;
                    }
                    if (tips.experiments != null && tips.experiments.Length > 0)
                    {
                        bValid = true;
                    }
                }
            }
            // Page 0 is the collapsed state, and it is reset on every show.
            aiShow.selectedIndex = 0;
            btnAILearn.visible = bValid ;
        }

        async void OnExitClick()
        {
            var result = await UIModule.MsgBox(I18NEx.Str("ExitClassroom"), I18NEx.Str("ExitClassroomMsg"), MsgBoxType.OKCancel, "quitCourse");
            // Only a result of 1 from the OK/Cancel box leads to the shutdown; any other result
            // leaves the course running.
            if (result == 1)
            {
                await this.mCourseProxy.Shutdown(false);
            }
        }

        private void OnBtnAIClick()
        {
            // Toggles the menu. From page 0 it opens to a page chosen by a bitmask of the
            // available lists (1 tips, 2 parses, 4 experiments); from any other page it collapses
            // back to 0.
            if (aiShow.selectedIndex == 0)
            {
                if (tips != null)
                {
                    int mask = 0;
                    if (tips.tips != null && tips.tips.Length > 0)
                    {
                        mask += 1;
                    }
                    if (tips.parses != null && tips.parses.Length > 0)
                    {
                        mask += 2;
                    }
                    if (tips.experiments != null && tips.experiments.Length > 0)
                    {
                        mask += 4;
                    }
                    // For example, tips and experiments but no parses gives 1 + 4 = 5; if all
                    // three lists are empty the mask stays 0 and the menu does not open.
                    aiShow.selectedIndex = mask;
                }
            }
            else
            {
                aiShow.selectedIndex = 0;
            }
        }

        private void OnShowTip()
        {
            // Collapses the menu before opening the popup. Each tip becomes an item whose resource
            // paths stay null where the tip has no resource or audio, and its video flag comes
            // from the tip's type.
            aiShow.selectedIndex = 0;
            if (tips.tips != null && tips.tips.Length > 0)
            {
                var tiplist = new List<AuxiliaryTipItem>();
                foreach (var tip in tips.tips)
                {
                    AuxiliaryTipItem item = new AuxiliaryTipItem();
                    item.fileName = tip.res?.GetResourcePath();
                    item.audioName = tip.audioRes?.GetResourcePath();
                    item.isVideo = tip.type == Dravilix.Morton3D.Player.Config.AuxiliaryTip.AuxiliaryTipType.VIDEO;
                    tiplist.Add(item);
                }
                VeryFacade.Instance.ShowWindowAsync("PopupAuxiliaryTip.Morton", tiplist, true);
            }
        }
        private void OnShowParse()
        {
            // Same conversion as OnShowTip, but over the parses and their own type enum, shown in
            // the same popup window.
            aiShow.selectedIndex = 0;
            if (tips.parses != null && tips.parses.Length > 0)
            {
                var tiplist = new List<AuxiliaryTipItem>();
                foreach (var tip in tips.parses)
                {
                    AuxiliaryTipItem item = new AuxiliaryTipItem();
                    item.fileName = tip.res?.GetResourcePath();
                    item.audioName = tip.audioRes?.GetResourcePath();
                    item.isVideo = tip.type == Dravilix.Morton3D.Player.Config.AuxiliaryParse.AuxiliaryParseType.VIDEO;
                    tiplist.Add(item);
                }
                VeryFacade.Instance.ShowWindowAsync("PopupAuxiliaryTip.Morton", tiplist, true);
            }
        }
        private void OnShowExp()
        {
            aiShow.selectedIndex = 0;
        }
    }
}
