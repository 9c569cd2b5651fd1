using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    /// <summary>What the C++ IDE's registration reads from the lesson and keeps for the view.</summary>
    public partial class CPPNewCommonInfo
    {
    }
}
