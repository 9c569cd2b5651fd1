/*
 * Four mediators with the same OnCreate inject the course quest widget into Python and C++ IDE
 * popups. They differ only in the view they bind and their mediator names. Each looks for a
 * titleBar child in the content pane and, if found, places the first quest widget beside its
 * courseName child. None of them overrides the enter or leave hooks, so any quest behaviour beyond
 * placement comes from CourseQuestInjectMediator.
 */
using FairyGUI;
using PureMVC.Interfaces;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Runtime.MVC;
using static Scripts.Hotfix.PopupPythonIDEQuestMediator;

namespace Scripts.Hotfix
{
    [View("PopupPythonIDE.PythonIDE")]
    public class PopupPythonIDEQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupPythonIDEQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            GObject titleBar = Window.contentPane.GetChild("titleBar");
            // titleBar is optional, and when it is absent OnCreate does nothing beyond
            // base.OnCreate.
            if (titleBar != null)
            {
                GObject courseName = titleBar.asCom.GetChild("courseName");
                _questWidgets[0].AddAsSibling(courseName, titleBar.asCom);
            }
        }
    }

    [View("PopupPythonSoftIDE.PythonIDE")]
    public class PopupPythonIDESoftQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupPythonIDESoftQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            GObject titleBar = Window.contentPane.GetChild("titleBar");
            if (titleBar != null)
            {
                GObject courseName = titleBar.asCom.GetChild("courseName");
                _questWidgets[0].AddAsSibling(courseName, titleBar.asCom);
            }
        }
    }



    /// <summary>
    /// Same lookup as above, bound to a different view path, so the titleBar must still contain
    /// courseName for the widget to be placed.
    /// </summary>
    [View("PopupCppHardIDE.PythonIDE")]
    public class PopupCppHardIDEQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupCppHardIDEQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            GObject titleBar = Window.contentPane.GetChild("titleBar");
            if (titleBar != null)
            {
                GObject courseName = titleBar.asCom.GetChild("courseName");
                _questWidgets[0].AddAsSibling(courseName, titleBar.asCom);
            }
        }
    }

    /// <summary>
    /// This is the fourth copy of the same placement, so a change to the title bar layout needs
    /// matching edits in all four classes.
    /// </summary>
    [View("PopupCppCodeIDE.PythonIDE")]
    public class PopupCppCodeIDEMediatorQuestMediator : CourseQuestInjectMediator
    {
        public override string MediatorName
        {
            get { return "PopupCppCodeIDEMediatorQuestMediator"; }
        }

        public override void OnCreate()
        {
            base.OnCreate();

            GObject titleBar = Window.contentPane.GetChild("titleBar");
            if (titleBar != null)
            {
                GObject courseName = titleBar.asCom.GetChild("courseName");
                _questWidgets[0].AddAsSibling(courseName, titleBar.asCom);
            }
        }
    }
}
