using System;
using VeryFS.Framework.Runtime;

namespace Scripts.Hotfix
{
    public partial class CppHardwareViewController
    {
        /// <summary>The code editor's page (the IDE browser).</summary>
        private VeryWebContainer GetCodeWebContainer()
        {
            return new VeryWebContainer(_ideBrowser);
        }

        /// <summary>The terminal's page: the same IDE page shows the terminal.</summary>
        private VeryWebContainer GetTerminalWebContainer()
        {
            return new VeryWebContainer(_ideBrowser);
        }

        /// <summary>Completes the level in the common way (the base view's complete button).</summary>
        private void OnClickBtnCompleteImp()
        {
            base.OnClickBtnComplete();
        }
    }
}
