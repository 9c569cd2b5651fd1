/*
 * Holds a shared base for course-content mediators and the stage mediator, which places the quest
 * widget inside the stage GUI. MortonStageQuest attaches the first quest widget under the "gui"
 * child and positions it by platform. It then hides the widget while the GUI's hideTopbar
 * controller is off index 0.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public abstract class CourseQuestInjectMediator : QuestInjectMediator
    {
        /// <summary>
        /// Null when the view component is not a PopupWindow, because of the as cast.
        /// </summary>
        protected PopupWindow Window => ViewComponent as PopupWindow;

        /// <summary>
        /// The base returns true for any non-null quest, so this gives the same result as a null
        /// check; the ContentPath branch only returns earlier.
        /// </summary>
        protected override bool IsInTargetQuest(Quest quest)
        {
            if (quest != null && quest.QuestConfig.QuestContent.ContentType == QuestContentType.ContentPath)
            {
                return true;
            }
            return base.IsInTargetQuest(quest);
        }
    }

    /// <summary>
    /// 课程中
    /// </summary>
    [View("Stage.Morton")]
    public class MortonStageQuest : CourseQuestInjectMediator
    {
        /// <summary>
        /// The "hideTopbar" controller of the gui child; null when the gui child or the controller
        /// is missing.
        /// </summary>
        private Controller _hideTopBarCtrl;
        
        public override string MediatorName => "MortonStageQuest";

        public override void OnCreate()
        {
            base.OnCreate();
            // Without a "gui" child nothing is attached, and the controller stays null.
            GComponent gui = ViewComponent.GetChild("gui")?.asCom;
            if (gui != null)
            {
                _hideTopBarCtrl = gui.GetController("hideTopbar");
                _hideTopBarCtrl?.onChanged.Add(HandleTopBarCtrlChanged);
                
                _questWidgets[0].AddAsChild(gui);
                if (UnityEngine.Application.isMobilePlatform)
                {
                    _questWidgets[0].Component.xy = new Vector2(120, 32);
                }
                else
                {
                    _questWidgets[0].Component.xy = new Vector2(20, 20);
                }
            }
        }

        /// <summary>
        /// Does nothing outside a quest. The widget is shown at controller index 0, or always when
        /// there is no controller.
        /// </summary>
        private void HandleTopBarCtrlChanged()
        {
            if (!_inQuest)
            {
                return;
            }
            _questWidgets[0].Component.visible = _hideTopBarCtrl == null || _hideTopBarCtrl.selectedIndex == 0;
        }
    }
}
