/*
 * Places quest widgets in the exam popup's title bar. The first goes inside the normal title
 * component. When a funC component exists, a second widget is created, added to _questWidgets and
 * placed next to funC's questionName child. Without titleBarRoot, no widget is placed.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupExam.Dramenix")]
    public class PopupDramenixExamQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupDramenixExamQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            var titleBarRoot = Window.contentPane.GetChild("titleBarRoot");
            if (titleBarRoot != null)
            {
                GComponent normal = titleBarRoot.asCom.GetChild("normal").asCom;
                GComponent funC = titleBarRoot.asCom.GetChild("funC")?.asCom;
                _questWidgets[0].AddAsChild(normal);
                if (UnityEngine.Application.isMobilePlatform)
                {
                    // On mobile platforms the first widget is shifted to x 80 within normal.
                    _questWidgets[0].Component.x = 80;
                }
                if (funC != null)
                {
                    QuestWidget temp = QuestWidget.Create();
                    _questWidgets.Add(temp);
                    GObject questionName = funC.GetChild("questionName");
                    temp.AddAsSibling(questionName, funC);
                }
            }
        }
    }
}
