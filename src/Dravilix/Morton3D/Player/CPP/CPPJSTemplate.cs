/*
 * Adds no behaviour of its own; every field and the C++ question setup come from the base
 * constructor.
 */
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.CPP
{
    public class CPPJSTemplate : CPPQuestionTemplate
    {
        public CPPJSTemplate(IConfig config, PythonSoftIdeType ideType) : base(config, ideType)
        {

        }

    }


}
