/*
 * Supplies a controller for program-reading classes that inherits all behaviour from
 * QuestionClassViewController except isQuestion, which returns false here.
 */
using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Dravilix.Morton3D;
using Dravilix.Morton3D.Player;

namespace Scripts.Hotfix
{
    public class ProgramReadingClassViewController : QuestionClassViewController
    {
        public const string TAG = "[ProgramReadingClassViewController]";

        protected override bool isQuestion => false;

        public ProgramReadingClassViewController(GComponent view, VeryMediator mediator) : base(view, mediator)
        {
        }
    }
}
