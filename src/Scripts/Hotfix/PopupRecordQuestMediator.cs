/*
 * Adds the first quest widget directly to the speaking popup's view at a fixed position: (120, 34)
 * on mobile platforms and (20, 20) elsewhere.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupSpeaking.Dramenix")]
    public class PopupRecordQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupRecordQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // The widget is added to the root view rather than beside a title bar, so its position
            // is relative to the whole popup.
            ViewComponent.AddChild(_questWidgets[0].Component);
            if (UnityEngine.Application.isMobilePlatform)
            {
                _questWidgets[0].Component.xy = new UnityEngine.Vector2(120f, 34f);
            }
            else
            {
                _questWidgets[0].Component.xy = new UnityEngine.Vector2(20f,20f);
            }
        }
    }
}
