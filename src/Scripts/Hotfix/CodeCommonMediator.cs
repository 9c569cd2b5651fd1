using FairyGUI;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>A mediator of a code IDE's screen.</summary>
    public abstract class CodeCommonMediator : VeryMediator, ICodeIdeMediator
    {
        public GComponent ViewCom { get; set; }

        public abstract ICodeIdeViewController ViewController { get; }

        public abstract void UpdateFairyGUIKeyboardInput(bool keyboardInput);

        /// <summary>The command that ends the class from this IDE.</summary>
        public virtual string FinalExitClass
        {
            get { return HotEvents.EVT_EXIT_CLASSROOM; }
        }
    }
}
