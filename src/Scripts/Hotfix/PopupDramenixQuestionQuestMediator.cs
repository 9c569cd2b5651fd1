/*
 * Attaches quest widgets beside the questionName label of up to three title bars in the question
 * popup. These are the top-level titleBar, plus the ones inside the leftRightLayOut and
 * upDownLayOut containers when present; each of those layouts gets its own new widget appended to
 * _questWidgets.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    [View("PopupQuestion.Dramenix")]
    public class PopupDramenixQuestionQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupDramenixQuestionQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            GComponent titleBar = Window.contentPane.GetChild("titleBar")?.asCom;
            // When titleBar is absent, the null-conditional access passes null through to
            // AddAsSibling instead of throwing here.
            _questWidgets[0].AddAsSibling(titleBar?.GetChild("questionName"), titleBar);

            GObject horizontal = Window.contentPane.GetChild("leftRightLayOut");
            if (horizontal != null)
            {
                QuestWidget temp1 = QuestWidget.Create();
                temp1.AddAsSibling(horizontal.asCom.GetChildByPath("titleBar.questionName"), horizontal.asCom.GetChild("titleBar").asCom);
                _questWidgets.Add(temp1);
            }
            GObject vertical = Window.contentPane.GetChild("upDownLayOut");
            if (vertical != null)
            {
                QuestWidget temp2 = QuestWidget.Create();
                temp2.AddAsSibling(vertical.asCom.GetChildByPath("titleBar.questionName"), vertical.asCom.GetChild("titleBar").asCom);
                _questWidgets.Add(temp2);
            }
        }
    }
}
