/*
 * Base C++ question template: the constructor installs a CPPNewCommonInfo carrying the IDE type
 * and sets the template name to "CPP".
 */
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using UnityEngine;

namespace Dravilix.Morton3D.Player.CppNew
{
    /**
     * 编程自由编辑页面
     */
    public class CPPNewJSTemplate : CPPNewQuestionTemplate
    {
        public CPPNewJSTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {
            commonInfo = new CPPNewCommonInfo();
            (commonInfo as CPPNewCommonInfo).ideType = ideType;
            name = "CPP";
        }
    }
}
