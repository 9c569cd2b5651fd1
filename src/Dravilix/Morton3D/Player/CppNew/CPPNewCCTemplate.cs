/*
 * Subclass of CPPNewJSTemplate that adds nothing and forwards config and IDE type to the base
 * constructor.
 */
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using UnityEngine;

namespace Dravilix.Morton3D.Player.CppNew
{
    /**
     * 编程Cc赛道 2步抓取回仪式流程
     */
    public class CPPNewCCTemplate : CPPNewJSTemplate
    {
        public CPPNewCCTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {
            
        }

    }
}
